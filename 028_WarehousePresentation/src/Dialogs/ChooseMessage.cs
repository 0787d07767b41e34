using System;
using Gtk;
using Warehouse.Component;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Edits a text of several lines; Message holds it after OK.</summary>
	public class ChooseMessage : DialogBase
	{
		#region Widgets

#pragma warning disable 649

		[Builder.Object] Dialog dlgChooseMessage;
		[Builder.Object] TextView txvMessage;
		[Builder.Object] Button btnOK;
		[Builder.Object] Button btnCancel;

#pragma warning restore 649

		#endregion

		public override Dialog DialogControl
		{
			get { return dlgChooseMessage; }
		}

		public string Message
		{
			get { return txvMessage.Buffer.Text; }
		}

		public ChooseMessage (string message)
		{
			Initialize ();
			txvMessage.Buffer.Text = message ?? string.Empty;
		}

		protected override void InitializeForm ()
		{
			FormHelper.LoadGlade (this, "Dialogs.ChooseMessage.ui", "dlgChooseMessage");
			btnOK.SetChildImage (FormHelper.LoadImage ("Ok.png", 24, 24));
			btnCancel.SetChildImage (FormHelper.LoadImage ("Cancel.png", 24, 24));
			btnOK.SetChildLabelText (Translator.GetString ("OK"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
			base.InitializeForm ();
			dlgChooseMessage.Title = Translator.GetString ("Text");
		}

		protected void btnOK_Clicked (object o, EventArgs args)
		{
			dlgChooseMessage.Respond ((ResponseType) ResponseCode_OK);
		}

		protected void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgChooseMessage.Respond ((ResponseType) ResponseCode_Cancel);
		}
	}
}
