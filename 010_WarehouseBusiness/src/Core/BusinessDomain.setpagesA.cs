using Warehouse.Business.Entities;

namespace Warehouse.Business
{
	public static partial class BusinessDomain
	{
		/// <summary>This computer's workstation in the connected database, stored there at the first read.</summary>
		public static Workstation CurrentWorkstation => Workstation.GetOrAdd (Environment.MachineName);
	}
}
