/*
 * Supplies the Mono.Addins operation editor for write-offs, and checks the write-off edit
 * restriction both in CanEditOperation and before building a page. GetEditorPage returns null when
 * access is denied or the operation is not found, and otherwise returns a BlankDocumentPage for
 * the id.
 */
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;

[Extension("/Warehouse/Presentation/OperationEditor")]

internal sealed class OperationEditorProvider2 : IOperationEditor
{
	/// <summary>
	/// Registered through Mono.Addins as the editor for write-offs.
	/// </summary>
	public OperationType SupportedType { get { return OperationType.WriteOff; } }

	public bool CanEditOperation(long operationId)
	{
		// The id is not checked; only the user's access decides.
		return BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Restrictions.WriteOffs.Edit);
	}

	public WbpOperationBase GetEditorPage(object operationId)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Restrictions.WriteOffs.Edit))
			return null;

		try
		{
			// operationId must be a boxed long; any other type throws InvalidCastException, which
			// is not caught here.
			return new BlankDocumentPage((long)operationId);
		}
		catch(OperationNotFoundException)
		{
			return null;
		}
	}
}
