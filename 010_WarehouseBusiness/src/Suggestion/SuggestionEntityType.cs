namespace Warehouse.Business.Suggestion
{
	/// <summary>The kind of entity a lookup looks for: an item by its barcode, a partner or a client company by its numbers.</summary>
	public enum SuggestionEntityType
	{
		Item,
		Partner,
		Client
	}
}
