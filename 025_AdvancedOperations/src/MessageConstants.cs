/// <summary>
/// The images of the message dialogs' kinds.
/// </summary>
internal static class MessageConstants
{
	public const string QuestionString = "Icons.Question32.png";
	public const string WarningString = "Icons.Warning32.png";
}
