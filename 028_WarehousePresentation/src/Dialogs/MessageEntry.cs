using System.Text.RegularExpressions;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// A message that asks for a line of text. With a ValidationRegex set, OK is answered only
	/// for text that matches it; other text shows ValidationErrorMessage and asks again.
	/// </summary>
	public class MessageEntry : Message
	{
		readonly Entry txtEntry = new Entry { Name = "txtEntry", ActivatesDefault = true };

		public string Text
		{
			get { return txtEntry.Text; }
			set { txtEntry.Text = value ?? string.Empty; }
		}

		/// <summary>Lets the text's translations be edited and kept in <paramref name="localizations"/> (FormHelper.LocalizeEntry).</summary>
		public void SetTextLocalizations (Business.Entities.LocalizationSet localizations)
		{
			txtEntry.LocalizeEntry (() => Text, localizations);
		}

		public string ValidationRegex { get; set; }

		public string ValidationErrorMessage { get; set; }

		public MessageEntry (string title, string icon, string message, string image = null)
			: base (title, icon, message, image)
		{
			DialogControl.VBox.PackStart (txtEntry, false, true, 6);
			txtEntry.Show ();
			Buttons = MessageButtons.OKCancel;
			DialogControl.DefaultResponse = ResponseType.Ok;
		}

		public override ResponseType Run ()
		{
			while (true) {
				ResponseType response = base.Run ();
				if (response != ResponseType.Ok || string.IsNullOrEmpty (ValidationRegex) || Regex.IsMatch (Text, ValidationRegex))
					return response;
				MessageError.ShowDialog (ValidationErrorMessage ?? Translator.GetString ("The value is not valid!"), ErrorSeverity.Warning);
			}
		}
	}
}
