using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Goods a partner returns from a sale; they come back into the location.
	/// </summary>
	public class RetSale : Operation<SaleDetail>
	{
		public RetSale ()
		{
			operationType = OperationType.Return;
		}

		protected override int Sign => 1;

		public static RetSale GetById (long id)
		{
			return GetById<RetSale> (OperationType.Return, id);
		}
	}
}
