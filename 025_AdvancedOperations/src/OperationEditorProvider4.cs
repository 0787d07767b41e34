/*
 * Registers the editor page for consignment returns. Both the permission check and opening a page
 * depend on the "operations.transfer" right. A page is opened from a long operation id and yields
 * null when access is denied or the operation cannot be found.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Data;

[Extension ("/Warehouse/Presentation/OperationEditor")]
sealed class OperationEditorProvider4: IOperationEditor
{
	public OperationType SupportedType
	{
		get { return OperationType.ConsignmentReturn; }
	}

	public bool CanEditOperation (long id)
	{
		return BusinessDomain.RestrictionTree.HasAccess("operations.transfer");
	}

	public WbpOperationBase GetEditorPage (object args)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess ("operations.transfer"))
			return null;

		try {
			// The untyped args must box a long; any other type throws an invalid cast that is not
			// caught here.
			return new ConsignmentReturnPage ((long)args);
		} catch (OperationNotFoundException) {
			return null;
		}
	}
}
