using Gtk;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Asks for a customer's phone number: OK is answered only for a number the helper takes as
	/// valid, and PhoneNumber is then the number in the helper's form.
	/// </summary>
	public class ChoosePhoneNumber : MessageEntry
	{
		readonly IPhoneNumberHelper helper;

		public string PhoneNumber { get; private set; }

		public ChoosePhoneNumber (IPhoneNumberHelper helper, string message)
			: base (Translator.GetString ("Phone number"), null, message, null)
		{
			this.helper = helper;
		}

		public override ResponseType Run ()
		{
			while (true) {
				ResponseType response = base.Run ();
				if (response != ResponseType.Ok)
					return response;
				string number = helper.CleanPhoneNumberInput (Text);
				if (helper.IsValidPhoneNumber (number)) {
					PhoneNumber = helper.NormalizePhoneNumber (number);
					return response;
				}
				MessageError.ShowDialog (Translator.GetString ("Please enter a valid phone number!"), ErrorSeverity.Warning);
			}
		}
	}
}
