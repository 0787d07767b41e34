using System.Net.Mail;

namespace Warehouse.Business
{
	/// <summary>
	/// Checks of the values the users type in.
	/// </summary>
	public static class Validator
	{
		/// <summary>Whether the text is one e-mail address, such as a mail can be sent to.</summary>
		public static bool IsValidEmail (string email)
		{
			if (string.IsNullOrWhiteSpace (email))
				return false;

			try {
				var address = new MailAddress (email.Trim ());
				return address.Address == email.Trim () && address.Host.Contains ('.');
			} catch (FormatException) {
				return false;
			}
		}
	}
}
