using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class SaleDetail : OperationDetail
	{
	}

	/// <summary>
	/// Goods sold to a partner from a location.
	/// </summary>
	public class Sale : Operation<SaleDetail>
	{
		public Sale ()
		{
			operationType = OperationType.Sale;
		}

		/// <summary>What the fiscal device signed the sale's receipt with, when it gave a signature.</summary>
		public SaleSignature Signature { get; set; }

		public static Sale GetById (long id)
		{
			return GetById<Sale> (OperationType.Sale, id);
		}
	}
}
