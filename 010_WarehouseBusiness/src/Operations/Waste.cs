using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class WasteDetail : OperationDetail
	{
	}

	/// <summary>
	/// Goods thrown away from a location: they leave the stock with no sale.
	/// </summary>
	public class Waste : Operation<WasteDetail>
	{
		public Waste ()
		{
			operationType = OperationType.Waste;
		}

		public static Warehouse.Data.Model.LazyListModel<Waste> GetAll (DataQuery query)
		{
			return GetAll<Waste> (OperationType.Waste, query);
		}

		public static Waste GetById (long id)
		{
			return GetById<Waste> (OperationType.Waste, id);
		}
	}
}
