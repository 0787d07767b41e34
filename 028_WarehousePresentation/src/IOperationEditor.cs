using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Opens the operations of one type for editing (an add-in at /Warehouse/Presentation/OperationEditor).
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/OperationEditor")]
	public interface IOperationEditor
	{
		OperationType SupportedType { get; }

		bool CanEditOperation (long id);

		/// <summary>The page that edits the operation with this id, or null when it may not be edited.</summary>
		WbpOperationBase GetEditorPage (object id);
	}
}
