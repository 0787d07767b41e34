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
		PurchaseTotal,
		/// <summary>The purchase price under the name the cost recalculation gives it.</summary>
		PriceIn = Purchase
	}
}
