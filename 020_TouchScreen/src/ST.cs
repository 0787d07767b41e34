/// <summary>The keys of the values the kitchen profile page ties to its fields (RenameableField.Data).</summary>
internal static class ST
{
	public const string EnumId = "EnumId";
}
