namespace Warehouse.Component.Documenting
{
	/// <summary>The kind of a table's row: its header, one of its items, or its footer.</summary>
	public enum TableRowType
	{
		Header,
		Item,
		Footer
	}
}
