/// <summary>
/// General texts of the order page (the start of a location path, a group that still holds
/// buttons); a class of the add-in's resources that no part held.
/// </summary>
internal static class MessagesGeneral
{
	public const string StartLocation = "Start";
	public const string GroupCannotBeDeleted = "The group \"{0}\" holds buttons and cannot be deleted.";
	public const string CannotDeleteGroup = "Icons.Warning32.png";
}
