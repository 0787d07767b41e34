namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Which kind of price an amount is, for its rounding.
	/// </summary>
	public enum PriceType
	{
		Sale,
		Purchase,
		SaleTotal,
		PurchaseTotal
	}
}
