/*
 * Registers as the operation printer for purchases. CanPrintOperation and PrintOperations apply
 * the same two gates: purchase prices must not be disabled and the purchase document right is
 * required. A direct print call is therefore refused too. Printing goes to EntityPrinter with
 * Purchase.GetById as loader, a receipt factory per operation, the button caption and a dialog for
 * several receipts.
 */
using Mono.Addins;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class PurchaseOperationPrinter : IOperationPrinter
{
    public OperationType SupportedType
    {
        get { return OperationType.Purchase; }
    }

    public bool CanPrintOperation(SourceItemId selectedOperation)
    {
        return !PresentationDomain.CheckPurchasePricesDisabled() && BusinessDomain.RestrictionTree.HasAccess("Report.PurchaseDocument");
    }

    public bool PrintOperations(IEnumerable<long> operationIds)
    {
        if (PresentationDomain.CheckPurchasePricesDisabled())
            return false;

        if (!BusinessDomain.RestrictionTree.HasAccess("Report.PurchaseDocument"))
            return false;

        return EntityPrinter.PrintOperations(operationIds, Purchase.GetById,
                                             p => new PurchaseReceipt(p), Translator.GetString("Pri&nt "),
                                             docs => new PrintMultiplePurchaseReceipts(docs));
    }
}
