using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class RestaurantOrderDetail : OperationDetail
	{
	}

	/// <summary>
	/// A table's order, open until it is paid: it is kept with its lines but moves no stock,
	/// which leaves with the sale the order becomes.
	/// </summary>
	public partial class RestaurantOrder : Operation<RestaurantOrderDetail>
	{
		public RestaurantOrder ()
		{
			operationType = OperationType.RestaurantOrder;
		}

		protected override int Sign => 0;

		public static RestaurantOrder GetById (long id)
		{
			return GetById<RestaurantOrder> (OperationType.RestaurantOrder, id);
		}
	}
}
