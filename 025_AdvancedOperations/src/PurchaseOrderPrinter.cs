/*
 * Adds purchase-order printing to the operation printer extension point. CanPrintOperation and
 * PrintOperations are both gated by the same two checks: purchase prices must not be disabled, and
 * the user needs access to the purchase price details restriction. When both pass, the ids are
 * loaded with PurchaseOrder.GetById, wrapped as PurchaseOrderReceipt documents and shown in a
 * PurchaseOrderReceiptsPrintDialog.
 */
using System.Collections.Generic;
using Warehouse.Data;
using Warehouse.Business;

using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Defines a operation printer for purchase orders.
/// </summary>
[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class PurchaseOrderPrinter : IOperationPrinter
{
    #region IOperationPrinter Members

    /// <summary>
    /// The id argument is not inspected, so the answer depends only on the two global checks.
    /// </summary>
    public bool CanPrintOperation(SourceItemId id)
    {
        //Check if purchase prices are disabled.
        if (PresentationDomain.CheckPurchasePricesDisabled())
            return false;

        return (BusinessDomain.RestrictionTree.HasAccess("Source/Business/Source/Restrictions/PurchasePriceDetails"));
    }

    public bool PrintOperations(IEnumerable<long> ids)
    {
        //Check if purchase prices are disabled.
        if (PresentationDomain.CheckPurchasePricesDisabled())
            return false;

        if (!BusinessDomain.RestrictionTree.HasAccess("Source/Business/Source/Restrictions/PurchasePriceDetails"))
            return false;

        return EntityPrinter.PrintOperations(
            ids,
            PurchaseOrder.GetById,
            e => new PurchaseOrderReceipt(e),
            Translator.GetString("Print Issue Reports"),
            documents => new PurchaseOrderReceiptsPrintDialog(documents));
    }

    #endregion

    #region IOperationPrinter Members

    /// <summary>
    /// This is the operation type that this printer is registered for.
    /// </summary>
    public OperationType SupportedType
    {
        get { return OperationType.PurchaseOrder; }
    }

    #endregion
}
