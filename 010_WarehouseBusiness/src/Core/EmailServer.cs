using System.Net.Mail;
using System.Net.Sockets;

namespace Warehouse.Business
{
	/// <summary>
	/// How sending an e-mail ended.
	/// </summary>
	public enum EmailResult
	{
		Success,
		/// <summary>The settings name no SMTP server.</summary>
		NoSmtpServer,
		/// <summary>The settings name no sender address.</summary>
		NoSender,
		InvalidPort,
		/// <summary>The server took the connection but refused the e-mail.</summary>
		SmtpError,
		InvalidConfiguration,
		InvalidAddress,
		ConnectionFailed
	}

	/// <summary>
	/// Sends e-mail through the SMTP server of the settings, from their sender address.
	/// </summary>
	public static class EmailServer
	{
		public static EmailResult SendEmail (string to, string subject, string body, bool isHtml, params string [] files)
		{
			return SendEmail (to, subject, body, isHtml, files, out _);
		}

		public static EmailResult SendEmail (string to, string subject, string body, out string error)
		{
			return SendEmail (to, subject, body, false, new string [0], out error);
		}

		private static EmailResult SendEmail (string to, string subject, string body, bool isHtml, string [] files, out string error)
		{
			error = null;
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			if (string.IsNullOrEmpty (config.SmtpServer))
				return EmailResult.NoSmtpServer;
			if (string.IsNullOrEmpty (config.EmailSender))
				return EmailResult.NoSender;
			if (config.SmtpPort <= 0 || config.SmtpPort > 65535)
				return EmailResult.InvalidPort;

			MailMessage message;
			try {
				message = new MailMessage (config.EmailSender, to, subject, body) { IsBodyHtml = isHtml };
			} catch (FormatException ex) {
				error = ex.Message;
				return EmailResult.InvalidAddress;
			} catch (ArgumentException ex) {
				error = ex.Message;
				return EmailResult.InvalidAddress;
			}

			using (message)
			using (var client = new SmtpClient (config.SmtpServer, config.SmtpPort)) {
				foreach (string file in files ?? new string [0])
					message.Attachments.Add (new Attachment (file));
				try {
					client.Send (message);
					return EmailResult.Success;
				} catch (SmtpException ex) when (ex.InnerException is SocketException || ex.InnerException is System.IO.IOException) {
					error = ex.InnerException.Message;
					return EmailResult.ConnectionFailed;
				} catch (SmtpException ex) {
					error = ex.Message;
					return EmailResult.SmtpError;
				}
			}
		}
	}
}
