using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Bought goods given back to the supplier; they leave the location.
	/// </summary>
	public class RetPurchase : Operation<PurchaseDetail>
	{
		public RetPurchase ()
		{
			operationType = OperationType.PurchaseReturn;
		}

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;

		public static RetPurchase GetById (long id)
		{
			return GetById<RetPurchase> (OperationType.PurchaseReturn, id);
		}
	}
}
