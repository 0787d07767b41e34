using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// A counted item: what the location was expected to hold, what was counted, and as its
	/// quantity the difference that brings the stock to the count.
	/// </summary>
	public class StockTakingDetail : OperationDetail
	{
		private double expectedQuantity;
		private double enteredQuantity;

		public double ExpectedQuantity
		{
			get { return expectedQuantity; }
			set { expectedQuantity = value; Quantity = enteredQuantity - expectedQuantity; }
		}

		public double EnteredQuantity
		{
			get { return enteredQuantity; }
			set { enteredQuantity = value; Quantity = enteredQuantity - expectedQuantity; }
		}
	}

	/// <summary>
	/// The count of a location's goods; it books the differences against the expected quantities.
	/// </summary>
	public class StockTakingOperation : Operation<StockTakingDetail>
	{
		public StockTakingOperation ()
		{
			operationType = OperationType.StockTaking;
		}

		protected override int Sign => 1;

		/// <summary>Saves the operation, with the counted quantity of each line.</summary>
		public override void Commit ()
		{
			CommitOperation ();
			foreach (StockTakingDetail detail in details)
				BusinessDomain.DataAccessProvider.ExecuteNonQuery ("UPDATE operations SET EnteredQtty = @entered WHERE ID = @id",
					new DbParam ("entered", detail.EnteredQuantity), new DbParam ("id", detail.Id));
		}

		/// <summary>Reads the lines with their counted quantities; what was expected is the count less the difference.</summary>
		public override void LoadDetails ()
		{
			base.LoadDetails ();
			foreach (StockTakingDetail detail in details) {
				double difference = detail.Quantity;
				detail.EnteredQuantity = BusinessDomain.DataAccessProvider.ExecuteScalar<double> (
					"SELECT COALESCE(EnteredQtty, 0) FROM operations WHERE ID = @id", new DbParam ("id", detail.Id));
				detail.ExpectedQuantity = detail.EnteredQuantity - difference;
			}
		}

		public static Warehouse.Data.Model.LazyListModel<StockTakingOperation> GetAll (DataQuery query)
		{
			return GetAll<StockTakingOperation> (OperationType.StockTaking, query);
		}

		public static StockTakingOperation GetById (long id)
		{
			return GetById<StockTakingOperation> (OperationType.StockTaking, id);
		}
	}
}
