/*
 * Asks the user for a catalog name, optionally prefilled, and returns it through Catalog once the
 * dialog has answered with the OK or Cancel response code.
 */
using System;
using Gtk;
using Warehouse.Component;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	public class ChooseCatalog : DialogBase
	{
		#region Widgets
		
        #pragma warning disable 649

		[Builder.Object] Dialog dlgChooseCatalog;
		[Builder.Object] Label lblCatalog;
		[Builder.Object] Entry txtCatalog;
        [Builder.Object] Button btnOK;
        [Builder.Object] Button btnCancel;
		
        #pragma warning restore 649

		#endregion
		
		public override Dialog DialogControl
		{
			get { return dlgChooseCatalog; }
		}
		
		public string Catalog
		{
			// Trimmed on every read, so leading or trailing spaces typed by the user never reach
			// the caller.
			get { return txtCatalog.Text.Trim(); }
		}
		
		public ChooseCatalog() : base ()
		{
			Initialize();
		}
		
		/// <summary>
		/// Prefills the entry with an existing catalog; the text is set only after Initialize has
		/// run.
		/// </summary>
		public ChooseCatalog(string catalog) : base ()
		{
			Initialize();
			txtCatalog.Text = catalog;
		}

        protected override void InitializeForm()
		{
			FormHelper.LoadGlade(this, "Dialogs.ChooseCatalog.ui", "dlgChooseCatalog");
            btnOK.SetChildImage(FormHelper.LoadImage("Ok.png", 24, 24));
            btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png", 24, 24));

            // Button captions are set before the base set-up runs; the label and title follow in
            // InitializeFormStrings.
            btnOK.SetChildLabelText(Translator.GetString("OK"));
            btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
            
            base.InitializeForm();

            InitializeFormStrings();
		}

        protected override void InitializeFormStrings()		
        {
            this.lblCatalog.SetText(Translator.GetString("Catalog:"));

            dlgChooseCatalog.Title = Translator.GetString("Enter Catalog");
        }

        protected void btnOK_Clicked(object o, EventArgs args)
		{
			// Only closes with the OK code; the caller reads Catalog afterwards.
			dlgChooseCatalog.Respond((ResponseType)ResponseCode_OK);
		}
		
		protected void btnCancel_Clicked(object o, EventArgs args)
		{
			dlgChooseCatalog.Respond((ResponseType)ResponseCode_Cancel);
		}

	}
}
