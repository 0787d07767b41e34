/// <summary>
/// The help pages of the Hub's dialogs.
/// </summary>
internal static class ApplicationHelpFile
{
	public const string WelcomeForm = "WelcomeDialog.html";
	public const string ReceiveReceiptForm = "ReceiveReceiptForm.html";
}
