/*
 * Opens Promotion operations in a PromotionPage for users who have the proforma invoice access
 * right. It returns null when that right is missing or the operation does not exist.
 */
using Mono.Addins;
using Gtk;

using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class OperationEditorAddin2 : IOperationEditor
{
	public OperationEditorAddin2()
	{
	}

	public Warehouse.Data.OperationType SupportedType
	{
		get { return Warehouse.Data.OperationType.Promotion; }
	}

	public bool CanEditOperation(long operationId)
	{
		return Warehouse.Business.BusinessDomain.RestrictionTree.HasAccess("/advanced_operations/operations/proforma_invoice/access");
	}

	public Warehouse.Presentation.WbpOperationBase GetEditorPage(object operationId)
	{
		if (!Warehouse.Business.BusinessDomain.RestrictionTree.HasAccess("/advanced_operations/operations/proforma_invoice/access"))
			return null;

		try
		{
			// The id must be a boxed long. Any other boxed type throws InvalidCastException, which
			// this code does not catch.
			return new PromotionPage((long)operationId);
		}
		catch (OperationNotFoundException)
		{
			return null;
		}
	}
}
