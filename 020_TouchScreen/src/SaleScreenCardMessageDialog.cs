/*
 * The dialog edits the custom notebook card message of a KioskSettings object together with its
 * per-language translations. The constructor loads the Glade layout, sets the texts and icons, and
 * copies the current message and localization JSON into the editor. OK writes both back into the
 * settings object and responds Ok. Cancel responds Cancel without touching the settings. Nothing
 * here persists the settings object itself.
 */
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class SaleScreenCardMessageDialog : DialogBase
{
	[Widget]
	Dialog dlgSaleScreenCardMessageSettings;
	[Widget]
	Label lblCustomMessage;
	[Widget]
	TextView txvCustomMessage;
	[Widget]
	Button btnOK;
	[Widget]
	Button btnCancel;

	readonly KioskSettings settings;
	LocalizationSet localization;
	/// <summary>
	/// This flag is set when OK's keyboard accelerator fires while the text view has focus. The
	/// Clicked event that follows is then ignored, so pressing the accelerator key while typing
	/// does not save and close.
	/// </summary>
	bool skipNextClick;

	public SaleScreenCardMessageDialog (KioskSettings settings)
	{
		this.settings = settings;
		this.LoadLocalGlade ("gc.glade", nameof (dlgSaleScreenCardMessageSettings));
		dlgSaleScreenCardMessageSettings.Title = Translator.GetString ("Message for Notebook");
		lblCustomMessage.SetText (Translator.GetString ("Custom notebook Message"));
		LoadSettings ();
		btnOK.SetChildLabelText (Translator.GetString ("Save message"), false);
		btnCancel.SetChildLabelText (Translator.GetString ("Exit"), false);
		btnOK.SetChildImage (FormHelper.LoadImage ("OK-icon.png"));
		btnCancel.SetChildImage (FormHelper.LoadImage ("exit.png"));
		btnOK.AccelCanActivate += btnOK_AccelCanActivate;
		btnOK.Clicked += btnOK_Clicked;
		btnCancel.Clicked += btnCancel_Clicked;
	}

	public override Dialog DialogControl => dlgSaleScreenCardMessageSettings;

	private void LoadSettings ()
	{
		localization = LocalizationSet.FromJson (settings.CustomSaleScreenCardLocalizationString);
		txvCustomMessage.Buffer.Text = settings.CustomSaleScreenCardMessage;
		// SaveSettings later serializes this same localization instance, so translations edited
		// through it are stored together with the message text.
		txvCustomMessage.LocalizeEntry (() => settings.CustomSaleScreenCardMessage, localization);
	}

	private void SaveSettings ()
	{
		settings.CustomSaleScreenCardMessage = txvCustomMessage.Buffer.Text;
		settings.CustomSaleScreenCardLocalizationString = localization.ToJson ();
	}

	/// <summary>
	/// ConnectBefore makes this run before GTK's default handling, so the flag is set before the
	/// accelerator's click arrives.
	/// </summary>
	[GLib.ConnectBefore]
	void btnOK_AccelCanActivate (object sender, AccelCanActivateArgs a)
	{
		skipNextClick = txvCustomMessage.HasFocus;
	}

	void btnOK_Clicked (object sender, System.EventArgs e)
	{
		if (skipNextClick) {
			// The flag is cleared here, so only one click is swallowed and the next real click
			// saves.
			skipNextClick = false;
			return;
		}

		SaveSettings ();
		dlgSaleScreenCardMessageSettings.Respond (ResponseType.Ok);
	}

	void btnCancel_Clicked (object sender, System.EventArgs e)
	{
		dlgSaleScreenCardMessageSettings.Respond (ResponseType.Cancel);
	}
}
