using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Prints the documents of one operation type (an add-in at /Warehouse/Presentation/OperationPrinter).
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/OperationPrinter")]
	public interface IOperationPrinter
	{
		OperationType SupportedType { get; }

		bool PrintOperations (IEnumerable<long> ids);
	}
}
