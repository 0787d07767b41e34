/*
 * Add-in document editor that opens the invoice dialog for the invoice tied to an operation. Input
 * invoices are looked up as received invoices. Every other type is looked up as an issued invoice,
 * by both operation id and type.
 */
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Gtk;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component.ListView;
using Warehouse.AdvancedOperations.Business.Operations;

[Extension ("/Warehouse/Presentation/DocumentEditor")]
sealed class InvoiceDocumentEditor : IDocumentEditor
{
	public InvoiceDocumentEditor() : base()
	{
	}
	
	public void EditInvoiceMeta (long operationId, OperationType operationType)
	{
        var invoice = operationType == OperationType.InputInvoice ?
            Invoice.GetReceivedForOperation(operationId) :
			Invoice.GetIssuedForOperation (operationId, operationType);

        // When no invoice exists for the operation, nothing is shown.
        if (invoice == null)
            return;
        using (var dialog = new InvoiceDialog(invoice, true))
            dialog.Run ();
	}
}
