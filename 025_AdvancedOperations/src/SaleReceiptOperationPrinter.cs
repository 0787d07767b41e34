/*
 * Operation-printer add-in for consignment sales. Both methods require the same restriction-tree
 * access. Printing loads each Sale by id and wraps it in a SaleReceipt, and a multi-receipt dialog
 * is supplied for when several documents are printed.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class SaleReceiptOperationPrinter : IOperationPrinter
{
	public SaleReceiptOperationPrinter()
	{
	}

	public OperationType SupportedType
	{
		get { return OperationType.ConsignmentSale; }
	}

	public bool CanPrintOperation(SourceItemId item)
	{
		// Only access is checked. The given item is not inspected.
		return BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291005656));
	}

	public bool PrintOperations(IEnumerable<long> operationIds)
	{
		return BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291005656)) && EntityPrinter.PrintOperations<Sale>(operationIds, Sale.GetById, sale => new SaleReceipt(sale), Translator.GetString(StringResolver.ResolveString(-1291000733)), documents => new PrintMultipleConsignmentSaleReceiptsDialog(documents));
	}
}
