using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Opens the document (invoice) issued for an operation to view or change its details; the
	/// editors register at /Warehouse/Presentation/DocumentEditor.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/DocumentEditor")]
	public interface IDocumentEditor
	{
		void EditInvoiceMeta (long operationId, OperationType operationType);
	}
}
