using System;
using Mono.Addins;

namespace Warehouse.Business
{
	/// <summary>
	/// A way to create a database, registered at /Warehouse/Business/DatabaseCreator (the Hub's
	/// replica creator); a database copy converts its target to big ids through each.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/DatabaseCreator")]
	public interface IDatabaseCreator
	{
		bool Create (string databaseName, bool returnFalseIfFiscalMemoryNotSynchronized);

		void ConvertToBigIds (Action<double> setProgress, Data.SQL.DataProvider provider);
	}
}
