using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Asks for a whole number: OK answers Ok only when the text is one, and GetInteger then gives it.</summary>
	public class ChooseNumber : DialogBase
	{
		[Widget] protected Dialog dlgChooseNumber;
		[Widget] protected Label lblNumber;
		[Widget] protected Entry txtNumber;
		[Widget] protected Button btnOK;
		[Widget] protected Button btnCancel;
		int number;

		public override Dialog DialogControl
		{
			get { return dlgChooseNumber; }
		}

		public ChooseNumber ()
		{
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			FormHelper.LoadGladeXML ("Dialogs.ChooseNumber.glade", "dlgChooseNumber").Autoconnect (this);
			btnOK.SetChildImage (FormHelper.LoadImage ("Icons.Ok24.png"));
			btnCancel.SetChildImage (FormHelper.LoadImage ("Icons.Cancel24.png"));
			dlgChooseNumber.Default = btnOK;
			base.InitializeForm ();
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChooseNumber.Title = Translator.GetString ("Number");
			lblNumber.SetText (Translator.GetString ("Number:"));
			btnOK.SetChildLabelText (Translator.GetString ("OK"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		}

		public int GetInteger ()
		{
			return number;
		}

		void btnOK_Clicked (object o, EventArgs args)
		{
			if (!int.TryParse (txtNumber.Text.Trim (), out number)) {
				txtNumber.SelectRegion (0, txtNumber.Text.Length);
				txtNumber.GrabFocus ();
				return;
			}
			dlgChooseNumber.Respond (ResponseType.Ok);
		}

		void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgChooseNumber.Respond (ResponseType.Cancel);
		}
	}
}
