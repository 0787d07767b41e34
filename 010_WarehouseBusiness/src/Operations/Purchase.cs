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

		/// <summary>The purchases that the query lets through, without their lines.</summary>
		public static Warehouse.Data.Model.LazyListModel<Purchase> GetAll (DataQuery query)
		{
			return GetAll<Purchase> (OperationType.Purchase, query);
		}

		public static Purchase GetById (long id)
		{
			return GetById<Purchase> (OperationType.Purchase, id);
		}
	}
}
