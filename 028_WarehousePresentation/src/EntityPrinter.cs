using System.Linq;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Prints saved operations through the printer that an add-in registers for their type at
	/// /Warehouse/Presentation/OperationPrinter.
	/// </summary>
	public static class EntityPrinter
	{
		/// <summary>
		/// Prints the operations of this type with these ids; false when no add-in prints the type
		/// or its printer printed nothing.
		/// </summary>
		public static bool PrintOperations (OperationType type, params long [] ids)
		{
			IOperationPrinter printer = PresentationDomain.GetAddins<IOperationPrinter> ("/Warehouse/Presentation/OperationPrinter")
				.FirstOrDefault (p => p.SupportedType == type);
			return printer != null && printer.PrintOperations (ids);
		}
	}
}
