namespace Warehouse.Business.Operations
{
	/// <summary>Where Operation.AutomaticProduction produces, and what runs before each production it saves.</summary>
	public class AutoProductionContext
	{
		public AutoProductionContext (long locationId)
		{
			LocationId = locationId;
		}

		public long LocationId { get; }

		public Action<Operation> BeforeProductionCommit { get; set; }

		/// <summary>What the location holds of a line's item before the line; null: what it holds now.</summary>
		public Func<OperationDetail, double> GetItemAvailability { get; set; }

		/// <summary>Whether the productions' purchase prices are worked out again from their materials.</summary>
		public bool PriceInRecalculate { get; set; } = true;
	}
}
