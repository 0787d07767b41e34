/*
 * Registers a printer for sales order operations. It is gated by the "ShowSalesOrderPrintDialog"
 * restriction, and it prints the given operations as sales order receipts in a multi-document
 * dialog.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
sealed class SalesOrderOperationPrinter : IOperationPrinter
{
	public OperationType SupportedType
	{
		get { return OperationType.SalesOrder; }
	}

	public bool CanPrintOperation(SourceItemId entityId)
	{
		return BusinessDomain.RestrictionTree.HasAccess("ShowSalesOrderPrintDialog");
	}

	public bool PrintOperations(IEnumerable<long> operationIds)
	{
		// Access is checked again here because this method does not depend on CanPrintOperation
		// having been called first.
		if (!BusinessDomain.RestrictionTree.HasAccess("ShowSalesOrderPrintDialog")) { return false; }

		// Each id is loaded with SalesOrder.GetById and wrapped in a SalesOrderReceipt. The
		// resulting documents go to the multi-receipt dialog.
		return EntityPrinter.PrintOperations<SalesOrder>
		(
			operationIds,
			SalesOrder.GetById,
			operation => new SalesOrderReceipt(operation),
			Translator.GetString("Sales Order Receipts"),
			documents => new PrintMultipleSalesOrderReceiptsDialog(documents)
		);
	}
}
