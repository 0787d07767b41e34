using System.IO;
using System.Text;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// Writes errors to the error log in the user's data folder; the Feedback program shows and
	/// sends that file.
	/// </summary>
	public static class ErrorHandling
	{
		private static readonly object syncRoot = new object ();

		/// <summary>
		/// Follows StoragePaths.UserAppDataFolder, so a changed folder changes the log file.
		/// </summary>
		public static string ErrLogFileName => Path.Combine (StoragePaths.UserAppDataFolder, "Error.log");

		public static void LogException (Exception ex, ErrorSeverity severity)
		{
			LogException (ex, null, severity);
		}

		public static void LogException (this Exception ex, string message = null, ErrorSeverity severity = ErrorSeverity.Error)
		{
			var text = new StringBuilder ();
			if (!string.IsNullOrEmpty (message))
				text.AppendLine (message);
			if (ex != null)
				text.AppendLine (ex.ToString ());

			Write (severity, text.ToString ());
		}

		public static void LogError (string message, ErrorSeverity severity = ErrorSeverity.Error)
		{
			Write (severity, message + Environment.NewLine);
		}

		/// <summary>
		/// Logs the message in the error log and in the database's application log, where the user
		/// sees it (its start there, and the whole message in the entry's details).
		/// </summary>
		public static void LogApplicationLogAndError (string message, ErrorSeverity severity = ErrorSeverity.Error)
		{
			LogError (message, severity);
			Entities.ApplicationLogEntry.AddNew (Str.Trim (message, 255, true), details: message);
		}

		private static void Write (ErrorSeverity severity, string text)
		{
			try {
				lock (syncRoot) {
					string file = ErrLogFileName;
					Directory.CreateDirectory (Path.GetDirectoryName (file));
					File.AppendAllText (file, string.Format ("[{0:yyyy-MM-dd HH:mm:ss}] {1} ({2}): {3}{4}",
						DateTime.Now, DataHelper.ProductFullName ?? DataHelper.ProductName, severity, text, Environment.NewLine));
				}
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			}
		}
	}
}
