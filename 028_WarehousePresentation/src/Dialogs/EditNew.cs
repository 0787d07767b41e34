using System;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Base of the dialogs that make or edit one thing: a derived class puts its fields into
	/// algContents; OK answers Ok (a derived class checks its fields first by overriding
	/// btnOK_Clicked) and Cancel answers Cancel.
	/// </summary>
	public abstract class EditNew : DialogBase
	{
		protected Dialog dlgEditNew;
		protected Alignment algContents;
		protected Button btnOK;
		protected Button btnCancel;
		/// <summary>The row of the dialog's buttons, where a derived class may add its own.</summary>
		protected HButtonBox hboButtons => dlgEditNew.ActionArea;

		public override Dialog DialogControl
		{
			get { return dlgEditNew; }
		}

		protected EditNew ()
		{
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			dlgEditNew = new Dialog { Name = "dlgEditNew", BorderWidth = 6 };
			algContents = new Alignment (0, 0, 1, 1) { BorderWidth = 6 };
			dlgEditNew.VBox.PackStart (algContents, true, true, 0);
			dlgEditNew.VBox.ShowAll ();
			// Not added as response buttons: OK answers only when btnOK_Clicked lets it.
			btnCancel = new Button (Translator.GetString ("Cancel")) { Name = "btnCancel" };
			btnCancel.Clicked += btnCancel_Clicked;
			btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
			btnOK.Clicked += btnOK_Clicked;
			dlgEditNew.ActionArea.PackStart (btnCancel);
			dlgEditNew.ActionArea.PackStart (btnOK);
			dlgEditNew.ActionArea.ShowAll ();
			base.InitializeForm ();
			InitializeFormStrings ();
		}

		protected virtual void btnOK_Clicked (object o, EventArgs args)
		{
			dlgEditNew.Respond (ResponseType.Ok);
		}

		protected virtual void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgEditNew.Respond (ResponseType.Cancel);
		}
	}
}
