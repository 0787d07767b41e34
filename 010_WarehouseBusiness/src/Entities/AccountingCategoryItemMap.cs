namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Which accounting category each items group is exported under; kept as JSON in a
	/// CustomConfig record.
	/// </summary>
	public class AccountingCategoryItemMap
	{
		/// <summary>The accounting category by the items group's code.</summary>
		public Dictionary<string, string> Categories { get; set; } = new Dictionary<string, string> ();

		/// <summary>The category a hotel link posts what no group's category names under.</summary>
		public string DefaultAccountingCategory { get; set; }

		/// <summary>The category the group is exported under; empty for a group that is not mapped.</summary>
		public string GetUsedAccountingCategory (string groupCode)
		{
			return groupCode != null && Categories.TryGetValue (groupCode, out string category) ? category : string.Empty;
		}
	}
}
