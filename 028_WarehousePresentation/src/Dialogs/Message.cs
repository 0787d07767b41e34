using Gtk;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// A dialog with a title, an icon and a message, answered with the buttons its MessageButtons
	/// name. The button answers are the matching Gtk.ResponseType values.
	/// </summary>
	public class Message : DialogBase
	{
		readonly Dialog dlgMessage;
		readonly Label lblMessage;
		readonly CheckButton chkRemember = new CheckButton (Translator.GetString ("Remember my choice"));
		MessageButtons buttons;

		public override Dialog DialogControl
		{
			get { return dlgMessage; }
		}

		/// <summary>The buttons in the order they show, with the answer each gives.</summary>
		static readonly (MessageButtons button, ResponseType response) [] buttonResponses = {
			(MessageButtons.Help, ResponseType.Help),
			(MessageButtons.Copy, ResponseType.Accept),
			(MessageButtons.Reset, ResponseType.Reject),
			(MessageButtons.Abort, ResponseType.Cancel),
			(MessageButtons.Ignore, ResponseType.Yes),
			(MessageButtons.Retry, ResponseType.Ok),
			(MessageButtons.Cancel, ResponseType.Cancel),
			(MessageButtons.No, ResponseType.No),
			(MessageButtons.NoAndChoose, ResponseType.Ok),
			(MessageButtons.YesAndChoose, ResponseType.Yes),
			(MessageButtons.Close, ResponseType.Close),
			(MessageButtons.Delete, ResponseType.Yes),
			(MessageButtons.Restart, ResponseType.Apply),
			(MessageButtons.Apply, ResponseType.Apply),
			(MessageButtons.Yes, ResponseType.Yes),
			(MessageButtons.OK, ResponseType.Ok)
		};

		public MessageButtons Buttons
		{
			get { return buttons; }
			set
			{
				buttons = value;
				foreach (Widget child in dlgMessage.ActionArea.Children)
					dlgMessage.ActionArea.Remove (child);
				foreach (var (button, response) in buttonResponses)
					if ((value & button) == button) {
						Widget added = dlgMessage.AddButton (Translator.GetString (button.ToString ()), response);
						added.Name = button.ToString ();
					}
				chkRemember.Visible = (value & MessageButtons.Remember) != 0;
			}
		}

		public bool RememberChoice
		{
			get { return chkRemember.Active; }
		}

		public string RememberChoiceText
		{
			get { return chkRemember.Label; }
			set { chkRemember.Label = value; }
		}

		public Message (string title, string icon, string message, string image)
		{
			dlgMessage = new Dialog { Title = title ?? string.Empty, BorderWidth = 6, Resizable = false };
			if (!string.IsNullOrEmpty (icon))
				dlgMessage.Icon = FormHelper.LoadImage (icon, 16, 16).Pixbuf;

			HBox hbox = new HBox (false, 12) { BorderWidth = 6 };
			if (!string.IsNullOrEmpty (image))
				hbox.PackStart (FormHelper.LoadImage (image, 32, 32), false, false, 0);
			lblMessage = new Label (message) { Wrap = true, Xalign = 0, Selectable = true, WidthRequest = 360 };
			hbox.PackStart (lblMessage, true, true, 0);
			dlgMessage.VBox.PackStart (hbox, true, true, 0);
			dlgMessage.VBox.ShowAll ();
			dlgMessage.VBox.PackStart (chkRemember, false, false, 0);
			Initialize ();
			Buttons = MessageButtons.OK;
		}

		/// <summary>
		/// Counts down <paramref name="seconds"/> on the button's label, then answers
		/// <paramref name="response"/> as if it was pressed.
		/// </summary>
		public void SetAutoPress (MessageButtons button, int seconds, ResponseType response)
		{
			Button pressed = dlgMessage.ActionArea.Children.OfType<Button> ().FirstOrDefault (b => b.Name == button.ToString ());
			string label = pressed?.Label;
			GLib.Timeout.Add (1000, () => {
				if (dlgMessage.Handle == IntPtr.Zero || !dlgMessage.Visible)
					return false;
				if (--seconds > 0) {
					if (pressed != null)
						pressed.Label = string.Format ("{0} ({1})", label, seconds);
					return true;
				}
				dlgMessage.Respond (response);
				return false;
			});
		}

		public static ResponseType ShowDialog (string title, string icon, string message, string image, MessageButtons buttons, MessageButtons defaultButton, int autoPressSeconds, bool remember)
		{
			using (Message dialog = new Message (title, icon, message, image)) {
				dialog.Buttons = buttons | (remember ? MessageButtons.Remember : 0);
				var (_, response) = buttonResponses.First (b => b.button == defaultButton);
				if (autoPressSeconds > 0)
					dialog.SetAutoPress (defaultButton, autoPressSeconds, response);
				return dialog.Run ();
			}
		}

		/// <summary>Puts <paramref name="image"/> before the message in place of the one it had.</summary>
		public void SetMessageImage (Image image)
		{
			var hbox = (HBox) lblMessage.Parent;
			foreach (Widget child in hbox.Children)
				if (child is Image)
					hbox.Remove (child);
			hbox.PackStart (image, false, false, 0);
			hbox.ReorderChild (image, 0);
			image.Show ();
		}

		/// <summary>Shows the message as Pango markup.</summary>
		public void SetMessageMarkup (string markup)
		{
			lblMessage.Markup = markup;
		}

		public void SetButtonText (MessageButtons button, string text)
		{
			foreach (Widget child in dlgMessage.ActionArea.Children) {
				Button btn = child as Button;
				if (btn != null && btn.Name == button.ToString ())
					btn.Label = text;
			}
		}

		public void SetButtonImage (MessageButtons button, Image image)
		{
			foreach (Widget child in dlgMessage.ActionArea.Children) {
				Button btn = child as Button;
				if (btn != null && btn.Name == button.ToString ())
					btn.Image = image;
			}
		}

		public static ResponseType ShowQuestionDialog (string title, string message, string details = null, string image = null, MessageButtons buttons = MessageButtons.YesNo, Window parent = null)
		{
			using (Message dialog = new Message (title, null, string.IsNullOrEmpty (details) ? message : message + "\n\n" + details, image)) {
				dialog.Buttons = buttons;
				if (parent != null)
					dialog.DialogControl.TransientFor = parent;
				return dialog.Run ();
			}
		}

		/// <summary>The message with the buttons given, and the choice to remember the answer where <paramref name="remember"/>.</summary>
		public static ResponseType ShowDialog (string title, string icon, string message, string image, MessageButtons buttons, bool remember)
		{
			using (Message dialog = new Message (title, icon, message, image)) {
				dialog.Buttons = buttons | (remember ? MessageButtons.Remember : 0);
				return dialog.Run ();
			}
		}

		/// <summary>Tells the user the message under its title, with OK.</summary>
		public static ResponseType ShowMessageDialog (string title, string message)
		{
			return ShowDialog (title, null, message, "Icons.Warning32.png");
		}

		public static ResponseType ShowDialog (string title, string icon, string message, string image, MessageButtons buttons = MessageButtons.OK)
		{
			using (Message dialog = new Message (title, icon, message, image)) {
				dialog.Buttons = buttons;
				return dialog.Run ();
			}
		}
	}

	public class MessageOkCancel : Message
	{
		public MessageOkCancel (string title, string icon, string message, string image = null)
			: base (title, icon, message, image)
		{
			Buttons = MessageButtons.OK | MessageButtons.Cancel;
		}
	}

	/// <summary>A Yes/No question whose answer the user may ask to be remembered.</summary>
	public class MessageYesNoRemember : Message
	{
		public MessageYesNoRemember (string title, string icon, string message, string image = null)
			: base (title, icon, message, image)
		{
			Buttons = MessageButtons.YesNo | MessageButtons.Remember;
		}
	}

	/// <summary>
	/// An error or warning message; the severity chooses the title and the picture.
	/// </summary>
	public class MessageError : Message
	{
		public MessageError (string message, ErrorSeverity severity, System.Exception ex = null)
			: this (message, null, severity, ex)
		{
		}

		public MessageError (string message, string icon, ErrorSeverity severity, System.Exception ex = null)
			: base (DataHelper.ProductFullName, icon, ex == null ? message : message + "\n\n" + ex.Message, GetImage (severity))
		{
		}

		static string GetImage (ErrorSeverity severity)
		{
			switch (severity) {
			case ErrorSeverity.Error:
			case ErrorSeverity.Critical:
			case ErrorSeverity.Stop:
				return "Icons.Error32.png";
			case ErrorSeverity.Warning:
				return "Icons.Warning32.png";
			default:
				return "Icons.Info32.png";
			}
		}

		public static ResponseType ShowDialog (string message, ErrorSeverity severity = ErrorSeverity.Error, System.Exception ex = null, MessageButtons buttons = MessageButtons.OK)
		{
			return ShowDialog (message, null, severity, ex, buttons);
		}

		public static ResponseType ShowDialog (string message, string icon, ErrorSeverity severity, System.Exception ex = null, MessageButtons buttons = MessageButtons.OK)
		{
			using (MessageError dialog = new MessageError (message, icon, severity, ex)) {
				dialog.Buttons = buttons;
				return dialog.Run ();
			}
		}
	}
}
