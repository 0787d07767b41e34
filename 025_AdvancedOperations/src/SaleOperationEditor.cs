/*
 * Registers an editor for return operations: CanEditOperation and GetEditorPage both require the
 * edit-operations right, and GetEditorPage opens a ReturnPage for the given id.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

[Extension ("/Warehouse/Presentation/OperationEditor")]
internal sealed class SaleOperationEditor: IOperationEditor
{
	#region IOperationEditor implementation

	public Warehouse.Data.OperationType SupportedType {
		get {
			return Warehouse.Data.OperationType.Return;
		}
	}

	public bool CanEditOperation(long opId)
	{
		return BusinessDomain.RestrictionTree.HasAccess (Warehouse.Presentation.AccessRestrictionSection.EditOperationsRestriction);
	}

	public Warehouse.Presentation.WbpOperationBase GetEditorPage(object id)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess (Warehouse.Presentation.AccessRestrictionSection.EditOperationsRestriction))
			return null;
		try {
			return new ReturnPage ((long) id, null);
		} catch (OperationNotFoundException) {
			return null;
		}
	}

	#endregion
}
