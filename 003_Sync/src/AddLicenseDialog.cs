/*
 * Shows a modal Gtk dialog that collects a license key and a subscription start date, then closes
 * with Ok only when both pass basic checks. InitializeForm loads the Glade layout, wires the
 * handlers and fills the date entry with today's UTC date. While the user types, txtCode_Changed
 * rewrites the key into a normalized form. After an Ok response, the caller reads the two values
 * through GetValidFrom and GetCode.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class AddLicenseDialog : DialogBase
{
	[Widget] private Gtk.Dialog dlgAddLicense;
	[Widget] private Gtk.Button btnOK;
	[Widget] private Gtk.Button btnCancel;
	[Widget] private Gtk.Button btnPurchase;
	[Widget] private Gtk.Label lblValidFrom;
	[Widget] private Gtk.Entry txtValidFrom;
	[Widget] private Gtk.Label lblCode;
	[Widget] private Gtk.Entry txtCode;

	#region Constructor
	public AddLicenseDialog()
	{
		Initialize();
	}
	#endregion
	#region Properties
	public override Gtk.Dialog DialogControl { get { return dlgAddLicense; } }
	protected override bool SaveDialogSettings { get { return false; } }
	#endregion
	#region Methods
	/// <summary>
	/// Parses the date entry each time it is called; btnOK_Clicked treats DateTime.MinValue as a
	/// date that could not be read.
	/// </summary>
	public DateTime GetValidFrom()
	{
		return BusinessDomain.GetDateValue(txtValidFrom.Text);
	}
	public string GetCode()
	{
		return txtCode.Text;
	}
	#endregion

	#region Form Logic
	/// <summary>
	/// Assigning txtCode.Text inside txtCode_Changed can raise Changed again, and this flag makes
	/// that nested call return without reformatting.
	/// </summary>
	bool _isModifing;
	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "DialogAddLicense.glade", "dlgAddLicense");
		dlgAddLicense.Icon = FormHelper.LoadLocalImage("img-locked-dbconnection").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage("img-ok-16"));
		btnCancel.SetChildImage(FormHelper.LoadImage("img-cancel-16"));

		// Focus is moved on Realized so the key entry is active as soon as the dialog appears.
		dlgAddLicense.Realized += (sender, args) => txtCode.GrabFocus();

		// Records a tracking event, then opens the purchase page in the default browser with
		// URL-encoded query values and the configured access token.
		btnPurchase.Clicked += (sender, args) =>
		{
			BusinessDomain.FeedbackProvider.TrackEvent("Open link", "Buy licence", null);
			ComponentHelper.OpenUrlInBrowser("https://purchase.torsalin.co/?ic_cust_token08=" + HttpUtility.UrlEncode("YOUR_CUSTOMER_TOKEN") + "&ic_access_token08=" + SyncConfiguration.GetInstance().ICAccessToken);
		};

		txtCode.Changed += txtCode_Changed;
		btnOK.Clicked += btnOK_Clicked;
		btnCancel.Clicked += btnCancel_Clicked;

		base.InitializeForm();
		InitializeFormStrings();

		txtValidFrom.Text = BusinessDomain.GetFormattedDate(DateTime.UtcNow.Date);
	}
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgAddLicense.Title = Translator.GetString("Register with torsalin.co");

		lblValidFrom.SetText(Translator.GetString("Subscription start date", "Subscribe to an torsalin.co plan"));
		lblCode.SetText(Translator.GetString("License key"));
		btnPurchase.SetChildLabelText(Translator.GetString("Purchase"));
		btnOK.SetChildLabelText(Translator.GetString("Validate licence and activate plan"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}

	void txtCode_Changed(object sender, EventArgs e)
	{
		if (_isModifing) return;
		try
		{
			_isModifing = true;

			var str = txtCode.Text;

			// The trailing "4" is read from the raw text before cleanup, and in that case a "4" is
			// appended after formatting.
			var is4E = str.EndsWith("4");

			// Remove invalid characters
			str = new string(str.ToUpper().Where(it => char.IsLetterOrDigit(it)).ToArray());
			// After the filter, "x7-k" has become "X7K" before Str.GetFormattedString runs.
			str = Str.GetFormattedString(str);

			if (is4E)
				str += "4";

			txtCode.Text = str;
			// The cursor move is deferred through a 10 ms GLib timeout so that it happens after
			// this handler has set the text.
			GLib.Timeout.Add(10, ChangeCursor);
		}
		finally
		{
			// Runs even if formatting throws, so the entry never stays locked against further
			// edits.
			_isModifing = false;
		}
	}

	/// <summary>
	/// The date is checked first, and on failure focus moves back to it. The key must then have at
	/// least 10 characters, counting whatever separators formatting added, so "ABC12" is rejected.
	/// </summary>
	void btnOK_Clicked(object sender, EventArgs e)
	{
		if (GetValidFrom() == DateTime.MinValue)
		{
			MessageError.ShowDialog(Translator.GetString("Please enter the valid date of the license."), ErrorSeverity.Normal);
			txtValidFrom.GrabFocus();
			return;
		}

		if (txtCode.Text.Length < 10)
		{
			MessageError.ShowDialog(Translator.GetString("Please enter a valid license code."), ErrorSeverity.Normal);
			return;
		}

		dlgAddLicense.Respond(Gtk.ResponseType.Ok);
	}
	void btnCancel_Clicked(object sender, EventArgs e)
	{
		dlgAddLicense.Respond(Gtk.ResponseType.Cancel);
	}

	/// <summary>
	/// Returning false removes the timeout source, so this runs once per scheduled call.
	/// </summary>
	bool ChangeCursor()
	{
		txtCode.Position = txtCode.Text.Length;
		return false;
	}
	#endregion
}
