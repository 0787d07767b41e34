using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>The operations' writes that the data provider takes for the kinds of operation.</summary>
	public static class OperationDataAccess
	{
		/// <summary>Saves the operation with the lines under its type and number, in one transaction; a new operation gets its number.</summary>
		public static void AddUpdateOperation<T> (this DataProvider provider, Operation<T> operation, IEnumerable<T> details) where T : OperationDetail
		{
			operation.CommitOperation (details);
		}

		/// <summary>
		/// Saves the operation as AddUpdateOperation does, refused (rolled back) when a line it takes
		/// out leaves the location short of the item and negative availability is not allowed; open
		/// restaurant orders count as taken when asked. The lines keep the prices they were given
		/// whatever the stock's valuation (<paramref name="itemsManagementType"/>).
		/// </summary>
		public static void AddUpdateOperation<T> (this DataProvider provider, Operation<T> operation, IEnumerable<T> details,
			bool subtractRestaurantOrders, ItemsManagementType itemsManagementType, bool allowNegativeAvailability) where T : OperationDetail
		{
			using (var transaction = new DbTransaction (provider)) {
				operation.CommitOperation (details);
				foreach (T detail in details.Where (d => d.DetailSign < 0 && !allowNegativeAvailability)) {
					double available = Entities.Item.GetAvailability (detail.ItemId, operation.LocationId) - (subtractRestaurantOrders ? provider.ExecuteScalar<double> (
						"SELECT COALESCE(SUM(Qtty), 0) FROM operations WHERE OperType = @type AND GoodID = @item AND ObjectID = @location",
						new DbParam ("type", OperationType.RestaurantOrder), new DbParam ("item", detail.ItemId), new DbParam ("location", operation.LocationId)) : 0);
					if (available < 0)
						throw new InsufficientItemAvailabilityException (detail.ItemName, detail.ItemId) { LocationId = operation.LocationId };
				}
				transaction.Complete ();
			}
		}

		/// <summary>
		/// Saves the operation as the form above does; the lines refer to nothing stored apart from
		/// them here, so the field of their reference and whether to keep it change nothing.
		/// </summary>
		public static void AddUpdateOperation<T> (this DataProvider provider, Operation<T> operation, IEnumerable<T> details,
			bool subtractRestaurantOrders, ItemsManagementType itemsManagementType, bool allowNegativeAvailability, DataField referenceField, bool keepReferences = false) where T : OperationDetail
		{
			provider.AddUpdateOperation (operation, details, subtractRestaurantOrders, itemsManagementType, allowNegativeAvailability);
		}
	}
}
