using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class TransferDetail : OperationDetail
	{
	}

	/// <summary>
	/// Goods moved from one location to another: each line leaves its source location (LocationId)
	/// and enters the target location, as two rows of the transfer's number.
	/// </summary>
	public class Transfer : Operation<TransferDetail>
	{
		public Transfer ()
		{
			operationType = OperationType.Transfer;
		}

		/// <summary>The keys of the properties the transfer columns keep on a line.</summary>
		public static class PropertyKeys
		{
			/// <summary>What the source location holds of the line's item.</summary>
			public const string SourceAvailability = "SourceAvailability";
			public const string AvailablePropertyKey = "Available";
			/// <summary>The lot the line takes; also the lot column's title.</summary>
			public const string TransferredLot = "Lot";
		}

		public long TargetLocationId { get; set; } = Entities.Location.DefaultId;

		/// <summary>The location the goods leave: the transfer's own location.</summary>
		public long SourceLocationId { get => LocationId; set => LocationId = value; }

		/// <summary>Saves the rows that take the goods out of the source, then those that bring them into the target.</summary>
		public override void Commit ()
		{
			DataProvider provider = BusinessDomain.DataAccessProvider;
			using (var transaction = new DbTransaction (provider)) {
				CommitOperation ();
				foreach (TransferDetail detail in increaseStoreAvailability ? details : Enumerable.Empty<TransferDetail> ())
					provider.ExecuteNonQuery (@"INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, OperatorID, Qtty, Sign,
  PriceIn, PriceOut, VATIn, VATOut, Discount, Date, Lot, LotID, Note, UserID, UserRealTime)
SELECT OperType, Acct, GoodID, PartnerID, @target, OperatorID, Qtty, 1, PriceIn, PriceOut, VATIn, VATOut, Discount, Date, Lot, LotID, Note, UserID, UserRealTime
FROM operations WHERE ID = @id", new DbParam ("target", TargetLocationId), new DbParam ("id", detail.Id));
				transaction.Complete ();
			}
		}

		private bool increaseStoreAvailability = true;

		/// <summary>Saves the transfer, its goods entering the target only when <paramref name="increaseStoreAvailability"/> (another site keeps the target's stock), and its payments when asked.</summary>
		public void CommitChanges (bool increaseStoreAvailability, bool savePayments)
		{
			this.increaseStoreAvailability = increaseStoreAvailability;
			try {
				if (savePayments)
					CommitChanges ();
				else
					Commit ();
			} finally {
				this.increaseStoreAvailability = true;
			}
		}

		/// <summary>The transfer with the lines that left its source, and the location they entered.</summary>
		/// <summary>The transfers that the query lets through, without their lines.</summary>
		public static Warehouse.Data.Model.LazyListModel<Transfer> GetAll (DataQuery query)
		{
			return GetAll<Transfer> (OperationType.Transfer, query);
		}

		public static Transfer GetById (long id)
		{
			Transfer transfer = GetById<Transfer> (OperationType.Transfer, id);
			if (transfer != null)
				transfer.TargetLocationId = BusinessDomain.DataAccessProvider.ExecuteScalar<long> (
					"SELECT ObjectID FROM operations WHERE OperType = @type AND Acct = @id AND Sign > 0 ORDER BY ID",
					new DbParam ("type", OperationType.Transfer), new DbParam ("id", id));
			return transfer;
		}

		/// <summary>The lines as they left the source location.</summary>
		public override void LoadDetails ()
		{
			details = new System.ComponentModel.BindingList<TransferDetail> (BusinessDomain.DataAccessProvider.GetOperationDetailsById<TransferDetail> (
				operationType, id, null, locationId, date, userId, loggedUserId, BusinessDomain.AppConfiguration.CurrencyPrecision,
				BusinessDomain.AppConfiguration.RoundedPrices, false));
		}
	}
}
