/*
 * Implements a modal dialog in which the user enters a number of stickers, either typed or through
 * an on-screen keypad, and sees the loyalty points they exchange for. Each change to the entry
 * recomputes the points from the configured exchange rate. OK accepts only a positive count within
 * the configured limit and then responds Ok; Cancel responds Cancel. ReadStickerCount and
 * CalculatePoints are public, so the entered count and its points can also be read from outside
 * the dialog.
 */
using System;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Gtk;

internal sealed class StickersExchangeDialog : DialogBase
{
	#region Internal variable

	private ChooseNumberPanel cnpNumberPanel;

	[Widget]
	private Gtk.Dialog dlgStickersExchange;
	[Widget]
	private Button btnOK;
	[Widget]
	private Button btnCancel;
	[Widget]
	private Label lblStickers;
	[Widget]
	private Entry txtStickers;
	[Widget]
	private Label lblPoints;
	[Widget]
	private Label lblPointsValue;
	[Widget]
	private Alignment algKeypad;

	#endregion

	#region Constructor

	public StickersExchangeDialog()
	{
		Initialize();
	}

	#endregion

	#region overrides

	public override Gtk.Dialog DialogControl
	{
		get { return dlgStickersExchange; }
	}

	public override string HelpFile
	{
		get { return StringDecoder.Decode(-56741698); }
	}

	#endregion

	public int ReadStickerCount()
	{
		// The text is parsed as a numeric expression and truncated to an int, so a parsed value of
		// 12.7 gives 12; text that cannot be parsed counts as 0.
		double value;
		return (int)(Number.TryParseExpression(txtStickers.Text, out value) ? value : 0);
	}

	public int CalculatePoints()
	{
		// The count times the exchange rate is rounded at retail price precision, and the int cast
		// then drops any fraction: at rate 1.5, 7 stickers give 10.5, which ends up as 10 after
		// the cast.
		return (int)Currency.Round(ReadStickerCount() * TouchScreenConfig.Addin.LoyaltyProviderStickersExchangeRate, PriceType.Retail);
	}

	#region Form

	protected override void InitializeForm()
	{
		//Load the glade file with the local directory path.

		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-56741734), StringDecoder.Decode(-56741673));

		// The widgets exist only after the glade load above, so the icon and button images are set
		// after it.
		dlgStickersExchange.Icon = FormHelper.LoadImage(StringDecoder.Decode(-56691375)).Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56712989)));
		btnCancel.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56712970)));

		// Initialize dialog.

		base.InitializeForm();
		InitializeFormStrings();
		ConnectEvents();

		// The keypad is given txtStickers as its target entry and is placed into the algKeypad
		// slot.
		cnpNumberPanel = new ChooseNumberPanel(null, txtStickers, false, true, true, false);
		cnpNumberPanel.Show();
		algKeypad.Add(cnpNumberPanel);
		
		dlgStickersExchange.Shown += new EventHandler(StickersExchangeDialog_Shown);
	}


	protected override void InitializeFormStrings()
	{
		// Initialize common strings.

		base.InitializeFormStrings();

		// initialize strings.

		dlgStickersExchange.Title = Translator.GetString("Exchange stickers for points");
		lblStickers.SetText(Translator.GetString("Stickers:"));
		lblPoints.SetText(Translator.GetString("Points:"));

		btnOK.SetChildLabelText(Translator.GetString("OK"), false);
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);
	}

	private void ConnectEvents()
	{
		txtStickers.Changed += HandleTotalChange;
		// The entry is cleared only after the Changed handler is attached.
		txtStickers.Text = "";
	}
	[GLib.ConnectBeforeAttribute]
	private void HandleTotalChange(object sender, EventArgs e)
	{
		int points = CalculatePoints();
		// Zero or negative points leave the value label blank instead of showing 0.
		lblPointsValue.SetText(points > 0 ? points.ToString() : "");
	}
	
	#endregion


	#region Events

	private void btnOK_Clicked(object sender, System.EventArgs e)
	{
		int value = ReadStickerCount();
		int limit = TouchScreenConfig.Addin.LoyaltyProviderStickersExchangeLimit;
		// A limit of zero or less means there is no upper bound. With a limit of 50, a count of 60
		// is rejected, as is any count of 0 or below, which includes text that cannot be parsed.
		if (value <= 0 || (value > limit && limit > 0))
		{
			MessageError.ShowDialog(Translator.GetString("Incorrect user entry."), ErrorSeverity.Error, null, MessageButtons.OK);
			// Focus returns to the entry and the dialog stays open so the value can be corrected.
			txtStickers.GrabFocus();
			return;
		}

		dlgStickersExchange.Respond(ResponseType.Ok);
	}


	private void btnCancel_Clicked(object sender, System.EventArgs e)
	{
		dlgStickersExchange.Respond(ResponseType.Cancel);
	}

	private void StickersExchangeDialog_Shown(object sender, EventArgs e)
	{
		txtStickers.GrabFocus();
	}
	#endregion
}
