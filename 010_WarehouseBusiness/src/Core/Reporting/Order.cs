using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>The fields of a report in the order its columns come.</summary>
	public class Order
	{
		public Order (params DbField [] fields)
		{
			Fields = fields ?? new DbField [0];
		}

		public DbField [] Fields { get; }
	}
}
