/*
 * Prints issued invoices for selected sales operations, with both entry points gated by sales
 * access. CanPrintOperation reads the item's operation type, falls back to Sale when no type field
 * is present, and accepts only sales and debit notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class InvoiceOperationPrinter : IOperationPrinter
{
    public OperationType SupportedType => OperationType.Invoice;

    public bool CanPrintOperation(SourceItemId item)
    {
        var itemType = OperationType.Sale;
        // OperationType is tried first, and Type is the fallback key.
        if (item.TryGetValue(DataField.OperationType, out var itemTypeValue) ||
            item.TryGetValue(DataField.Type, out itemTypeValue))
        {
            itemType = (OperationType)Enum.ToObject(typeof(OperationType), itemTypeValue);
        }

        if (!itemType.IsIn(OperationType.Sale, OperationType.DebitNote))
        {
            return false;
        }

        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Business.Configuration.SalesAccessTree);
    }

    public bool PrintOperations(IEnumerable<long> documentIds)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Business.Configuration.SalesAccessTree))
        {
            return false;
        }

        // Each id goes through GetIssuedByNumber, so ids without an issued invoice are dropped
        // silently.
        var docsAndReceipts = documentIds.Select(Invoice.GetIssuedByNumber).Where(invoice => invoice is not null).ToArray();

        // One invoice opens InvoiceDialog and several open a multi-invoice dialog. The result is
        // true only when the dialog closes with OK.
        if (docsAndReceipts.Length == 1)
        {
            using var previewInvoice = new InvoiceDialog(docsAndReceipts[0]);
            return previewInvoice.Run() == ResponseType.Ok;
        }
        else if (docsAndReceipts.Length > 1)
        {
            using var previewDoc = new PrintMultipleInvoices(docsAndReceipts.Cast<InvoiceBase>().ToArray());
            return previewDoc.Run() == ResponseType.Ok;
        }

        // When nothing matched, no dialog is shown and true is returned.
        return true;
    }
}
