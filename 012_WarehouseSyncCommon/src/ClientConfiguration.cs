using Warehouse.Business;

namespace Warehouse.Sync.Common
{
	/// <summary>The base of the sync clients' settings.</summary>
	public class ClientConfiguration : ConfigurationBase
	{
	}
}
