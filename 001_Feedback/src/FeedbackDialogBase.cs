using System;
using System.IO;
using System.Text;
using Feedback;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Base of the dialogs that send a feedback report: the sender, the message and the error log go
/// to the feedback server through <see cref="BinaryUploader"/>.
/// </summary>
public abstract class FeedbackDialogBase : DialogBase
{
	/// <summary>
	/// Seconds that sending waits for the server.
	/// </summary>
	private const int UploadTimeout = 30;

	/// <summary>
	/// Reads the error log that ErrorHandling writes; empty when there is none.
	/// </summary>
	protected static string ReadErrorLog()
	{
		string fileName = ErrorHandling.ErrLogFileName;
		if (!File.Exists(fileName))
			return string.Empty;

		// The log may still be open for writing by the program that wrote it.
		using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		using (var reader = new StreamReader(stream))
			return reader.ReadToEnd();
	}

	/// <summary>
	/// Sends the report: the product and sender, the message and the error log (the log file when
	/// <paramref name="errorLog"/> is null). A failure is logged and gives false.
	/// </summary>
	public static bool SendFeedbackReport(string email, string message, string errorLog, string senderName)
	{
		try
		{
			string sender = string.Join("\n", DataHelper.ProductFullName, senderName, email);
			using (var uploader = new BinaryUploader(UploadTimeout))
				uploader.UploadAll(Encoding.UTF8.GetBytes(sender),
					Encoding.UTF8.GetBytes(message ?? string.Empty),
					Encoding.UTF8.GetBytes(errorLog ?? ReadErrorLog()));
			return true;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
			return false;
		}
	}
}
