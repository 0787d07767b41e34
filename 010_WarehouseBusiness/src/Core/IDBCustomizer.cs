using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// An add-in at /Warehouse/Business/DBCustomizer that fills a database the program has just
	/// made (BusinessDomain.OnDatabaseCreated) with its own data.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/DBCustomizer")]
	public interface IDBCustomizer
	{
		void DbCreated (string settingsDbName, CreateDatabaseType createdType);
	}
}
