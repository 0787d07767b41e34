using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class PurchaseDetail : OperationDetail
	{
		public override double Price => PriceIn;

		public override double VAT => VATIn;

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;
	}

	/// <summary>
	/// Goods bought from a partner into a location.
	/// </summary>
	public class Purchase : Operation<PurchaseDetail>
	{
		public Purchase ()
		{
			operationType = OperationType.Purchase;
		}

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;

		protected override int Sign => 1;

		public static Purchase GetById (long id)
		{
			return GetById<Purchase> (OperationType.Purchase, id);
		}
	}
}
