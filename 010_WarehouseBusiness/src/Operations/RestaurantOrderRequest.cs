using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Operations
{
	/// <summary>A line of a restaurant order request: an item asked for, with the time it was asked for (its TimeStamp).</summary>
	public class RestaurantOrderRequestDetail : RestaurantOrderDetail
	{
	}

	/// <summary>
	/// An order asked for at a table from outside the order screen (a guest's or a waiter's device),
	/// kept until the order screen takes it into the table's order or refuses it.
	/// </summary>
	public class RestaurantOrderRequest : OperationWithPropertiesBase<RestaurantOrderRequestDetail>
	{
		public RestaurantOrderRequest ()
		{
			operationType = OperationType.RestaurantOrderRequest;
		}

		/// <summary>Whether items are asked for; the other requests (a call for the waiter or the bill) carry notes alone.</summary>
		public bool IsItemsOrder => Details.Any (d => d.ItemId > 0);

		public static RestaurantOrderRequest GetById (long id)
		{
			return GetById<RestaurantOrderRequest> (OperationType.RestaurantOrderRequest, id);
		}

		/// <summary>The requests waiting, of a location, a partner, a user and a unit (a workstation) where they are given.</summary>
		public static LazyListModel<RestaurantOrderRequest> Get (long? locationId, long? partnerId, long? userId, long? unitId)
		{
			return new LazyListModel<RestaurantOrderRequest> (() => BusinessDomain.DataAccessProvider.ExecuteList<long> (
					@"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND (@location IS NULL OR ObjectID = @location)
  AND (@partner IS NULL OR PartnerID = @partner) AND (@user IS NULL OR UserID = @user) AND (@unit IS NULL OR OperatorID = @unit) ORDER BY Acct",
					new DbParam ("type", OperationType.RestaurantOrderRequest), new DbParam ("location", locationId),
					new DbParam ("partner", partnerId), new DbParam ("user", userId), new DbParam ("unit", unitId))
				.Select (GetById).Where (o => o != null));
		}
	}
}
