/*
 * Document-creator extension for purchases: Run opens an invoice dialog for that single purchase,
 * but only if the user has the AdvancedOperationSalesOrderPrepareSnapshot access right.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/DocumentCreator")]
sealed class PurchaseDocumentCreator : IDocumentCreator
{
    public bool SupportsOperaiton(Operation operation)
    {
        return operation is Purchase;
    }

    public void Run(Operation operation)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess("AdvancedOperationSalesOrderPrepareSnapshot")) {
            return;
        }

        // The dialog is disposed when it closes.
        using (InvoiceDialog dialog = new InvoiceDialog(new[] { (Purchase)operation })) {
            dialog.Run();
        }
    }
}
