/*
 * Editor add-in for price change operations that opens a PriceChangePage only for users with the
 * proforma invoice page access right.
 */
using Mono.Addins;

using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/OperationEditor")]
sealed class OperationEditorAddin: IOperationEditor {
	public OperationEditorAddin() { }

	public OperationType SupportedType {
		get {return OperationType.PriceChange;}
	}

	public bool CanEditOperation(long id) {
		return BusinessDomain.RestrictionTree.HasAccess("Page_Proforma_Invoice");
	}

	public WbpOperationBase GetEditorPage(object id) {
		if (!BusinessDomain.RestrictionTree.HasAccess("Page_Proforma_Invoice")) {
			return null;
		}
		// The id must be a boxed long or the cast throws; an operation that is not found yields
		// null instead of a page.
		try {
			return new PriceChangePage((long) id);
		}
		catch (Warehouse.Business.Operations.OperationNotFoundException) {
			return null;
		}
	}
}
