namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Which accounting category each items group is exported under; kept as JSON in a
	/// CustomConfig record.
	/// </summary>
	public class AccountingCategoryItemMap
	{
	}
}
