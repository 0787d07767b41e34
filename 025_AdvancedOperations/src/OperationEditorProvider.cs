/*
 * Registers an operation editor extension for booking payment operations, with access gated by one
 * restriction-tree entry. GetEditorPage also returns null when purchase prices are disabled or
 * when the operation is not found; otherwise it builds a PurchaseReturnPage for the id.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.AdvancedOperations.Presentation.Operations;

[Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class OperationEditorProvider : IOperationEditor {
    public OperationType SupportedType => OperationType.BookingPayment;

    public bool CanEditOperation(long id) {
        return BusinessDomain.RestrictionTree.HasAccess("8DD86DCA-BEDF-44f7-B431-C9228C741910");
    }

    public WbpOperationBase GetEditorPage(object id) {
        if (!BusinessDomain.RestrictionTree.HasAccess("8DD86DCA-BEDF-44f7-B431-C9228C741910")) {
            return null;
        }

        if (Warehouse.Presentation.PresentationDomain.CheckPurchasePricesDisabled()) {
            return null;
        }

        try {
            // The id must be a boxed long, because unboxing with this cast throws for any other
            // type.
            return new PurchaseReturnPage((long)id);
        } catch (OperationNotFoundException) {
            return null;
        }
    }
}
