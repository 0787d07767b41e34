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

		/// <summary>
		/// Saves the operation as rows of lines of another kind than its own (a booking's stays), in
		/// one transaction: each row at the line's location (the operation's where the line has
		/// none) and, with <paramref name="keepReferences"/>, with the document the line refers to.
		/// The rows are written anew each time; the operation must have its number.
		/// </summary>
		public static void AddUpdateOperation<TDetail> (this DataProvider provider, Operation operation, IEnumerable<TDetail> details,
			bool subtractRestaurantOrders, ItemsManagementType itemsManagementType, bool allowNegativeAvailability, DataField referenceField, bool keepReferences = false) where TDetail : OperationDetail
		{
			if (operation.TimeStamp == DateTime.MinValue)
				operation.TimeStamp = BusinessDomain.Now;
			using (var transaction = new DbTransaction (provider)) {
				var type = new DbParam ("type", operation.OperationType);
				var number = new DbParam ("id", operation.Id);
				provider.ExecuteNonQuery ("DELETE FROM operations WHERE OperType = @type AND Acct = @id", type, number);
				foreach (TDetail detail in details) {
					provider.ExecuteNonQuery (@"INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, OperatorID, Qtty, Sign,
  PriceIn, PriceOut, VATIn, VATOut, Discount, Date, Lot, LotID, Note, SrcDocID, UserID, UserRealTime)
VALUES (@type, @id, @item, @partner, @location, @operator, @quantity, @sign,
  @priceIn, @priceOut, @vatIn, @vatOut, @discount, @date, @lot, @lotId, @note, @reference, @user, @timeStamp)",
						type, number, new DbParam ("item", detail.ItemId), new DbParam ("partner", operation.PartnerId),
						new DbParam ("location", detail.LocationId > 0 ? detail.LocationId : operation.LocationId), new DbParam ("operator", operation.LoggedUserId),
						new DbParam ("quantity", detail.Quantity), new DbParam ("sign", detail.DetailSign ?? 0), new DbParam ("priceIn", detail.PriceIn),
						new DbParam ("priceOut", detail.PriceOut), new DbParam ("vatIn", detail.VATIn), new DbParam ("vatOut", detail.VATOut),
						new DbParam ("discount", detail.Discount), new DbParam ("date", operation.Date), new DbParam ("lot", detail.Lot),
						new DbParam ("lotId", detail.LotId), new DbParam ("note", detail.Note), new DbParam ("reference", keepReferences ? detail.ReferenceDocumentId : (long?) null),
						new DbParam ("user", operation.UserId), new DbParam ("timeStamp", operation.TimeStamp));
					long oldId = detail.Id;
					detail.Id = provider.GetLastAutoId ();
					detail.CommitProperties (oldId);
				}
				transaction.Complete ();
			}
		}
	}
}
