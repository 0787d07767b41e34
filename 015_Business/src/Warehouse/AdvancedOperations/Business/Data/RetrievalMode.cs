namespace Warehouse.AdvancedOperations.Business.Data
{
	/// <summary>
	/// How much of a consignment's details the extender loads: every row, the rows a list shows,
	/// or one row per item.
	/// </summary>
	public enum RetrievalMode
	{
		Default,
		FullData,
		SimpleListData,
		DistinctItem
	}
}
