using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation.SetupAssistant;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Shows a setup card's page (of partners or of locations) under the card's title: OK answers Ok
	/// once the page checks what was entered and saves it; Cancel saves nothing.
	/// </summary>
	public class EditNewPartnersSetup : DialogBase
	{
		readonly Dialog dlgEditNewPartnersSetup;
		readonly Func<bool> validate;
		readonly System.Action commitChanges;

		public override Dialog DialogControl
		{
			get { return dlgEditNewPartnersSetup; }
		}

		public EditNewPartnersSetup (PartnersSetup page, string title)
			: this (page.GetPageWidget (), page.Validate, page.CommitChanges, title)
		{
		}

		public EditNewPartnersSetup (LocationsSetup page, string title)
			: this (page.GetPageWidget (), page.Validate, page.CommitChanges, title)
		{
		}

		EditNewPartnersSetup (Widget pageWidget, Func<bool> validate, System.Action commitChanges, string title)
		{
			this.validate = validate;
			this.commitChanges = commitChanges;
			dlgEditNewPartnersSetup = new Dialog { Name = "dlgEditNewPartnersSetup", Title = title, BorderWidth = 6 };
			dlgEditNewPartnersSetup.SetDefaultSize (500, 400);
			var scroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Automatic, VscrollbarPolicy = PolicyType.Automatic };
			scroll.AddWithViewport (pageWidget);
			dlgEditNewPartnersSetup.VBox.PackStart (scroll, true, true, 0);
			dlgEditNewPartnersSetup.VBox.ShowAll ();
			dlgEditNewPartnersSetup.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel).Name = "btnCancel";
			// Not a response button: OK answers only once the page is valid and saved.
			var btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
			btnOK.Clicked += btnOK_Clicked;
			dlgEditNewPartnersSetup.ActionArea.PackStart (btnOK);
			btnOK.Show ();
			Initialize ();
		}

		void btnOK_Clicked (object sender, EventArgs e)
		{
			if (!validate ())
				return;
			commitChanges ();
			dlgEditNewPartnersSetup.Respond (ResponseType.Ok);
		}
	}
}
