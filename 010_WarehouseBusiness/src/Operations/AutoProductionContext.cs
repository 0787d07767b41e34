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
	}
}
