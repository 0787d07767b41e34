namespace Warehouse.Business.Suggestion
{
	/// <summary>The icon a suggestion shows: none, or the object its GetCustomIconObject gives.</summary>
	public enum SuggestionEntityIcon
	{
		None,
		Custom
	}
}
