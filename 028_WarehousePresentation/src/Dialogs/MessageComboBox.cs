using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// A message with a choice from a list under it (a period, a location ...), answered with OK or
	/// Cancel; the caller fills the combo box and reads the value chosen.
	/// </summary>
	public class MessageComboBox : DialogBase
	{
		readonly Dialog dlgMessage;

		public override Dialog DialogControl => dlgMessage;

		public ComboBox ComboBox { get; } = new ComboBox ();

		public MessageComboBox (string title, string icon, string message, string image = null)
		{
			dlgMessage = new Dialog { Title = title ?? string.Empty, BorderWidth = 6, Resizable = false };
			if (!string.IsNullOrEmpty (icon))
				dlgMessage.Icon = FormHelper.LoadImage (icon, 16, 16).Pixbuf;

			HBox hbox = new HBox (false, 12) { BorderWidth = 6 };
			if (!string.IsNullOrEmpty (image))
				hbox.PackStart (FormHelper.LoadImage (image, 32, 32), false, false, 0);
			VBox vbox = new VBox (false, 6);
			vbox.PackStart (new Label (message) { Wrap = true, Xalign = 0, WidthRequest = 360 }, false, false, 0);
			vbox.PackStart (ComboBox, false, false, 0);
			hbox.PackStart (vbox, true, true, 0);
			dlgMessage.VBox.PackStart (hbox, true, true, 0);
			dlgMessage.VBox.ShowAll ();
			dlgMessage.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel);
			dlgMessage.AddButton (Translator.GetString ("OK"), ResponseType.Ok);
			dlgMessage.DefaultResponse = ResponseType.Ok;
			Initialize ();
		}
	}
}
