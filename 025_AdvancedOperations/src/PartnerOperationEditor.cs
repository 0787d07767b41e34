/*
 * Supplies, as an add-in extension, the editor page for purchase-order operations. Both the edit
 * check and the page request are gated on the purchase-return edit right. No page is returned when
 * purchase prices are disabled or when the operation cannot be found.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class PartnerOperationEditor : IOperationEditor
{
    public OperationType SupportedType => OperationType.PurchaseOrder;

    public bool CanEditOperation(long id) => BusinessDomain.RestrictionTree.HasAccess("AdvancedOperations/PurchaseReturn/Edit");

    public WbpOperationBase GetEditorPage(object id)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess("AdvancedOperations/PurchaseReturn/Edit"))
            return null;

        if (PresentationDomain.CheckPurchasePricesDisabled())
            return null;
        try
        {
            // The id arrives as an object and must unbox to a long; a missing operation gives null
            // instead of an exception.
            return new PurchaseOrderPage((long)id);
        }
        catch (OperationNotFoundException)
        {
            return null;
        }
    }
}
