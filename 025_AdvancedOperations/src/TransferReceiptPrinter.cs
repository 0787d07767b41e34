/*
 * Registers a transfer receipt printer at the add-in operation printer extension point, turning
 * each selected transfer into a transfer receipt document.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class TransferReceiptPrinter : Warehouse.Presentation.IOperationPrinter
{
	public Warehouse.Data.OperationType SupportedType
	{
		get
		{
			return Warehouse.Data.OperationType.Transfer;
		}
	}
	public bool CanPrintOperation(Warehouse.Data.SourceItemId item)
	{
		// Access depends only on the transfer receipt permission; the item argument is not
		// consulted.
		return Warehouse.Business.BusinessDomain.RestrictionTree.HasAccess("oper.transfer.print.transferReceipt");
	}
	public bool PrintOperations(System.Collections.Generic.IEnumerable<long> operationIds)
	{
		// The permission is checked again, and without it nothing is loaded and false is returned.
		// Otherwise each id is loaded with Transfer.GetById and wrapped in a TransferReceipt, and
		// the multi-receipt dialog factory is used for printing several documents.
		return Warehouse.Business.BusinessDomain.RestrictionTree.HasAccess("oper.transfer.print.transferReceipt") && Warehouse.Presentation.EntityPrinter.PrintOperations<Warehouse.Business.Operations.Transfer>(operationIds, new Func<long, Warehouse.Business.Operations.Transfer>(Warehouse.Business.Operations.Transfer.GetById), (Warehouse.Business.Operations.Transfer transfer) => new Warehouse.Business.Documents.TransferReceipt(transfer), Warehouse.Business.Translator.GetString("Print transfer receipts", null), (Warehouse.Business.Documents.Document[] documents) => new Warehouse.Presentation.Dialogs.PrintMultipleTransferReceipts(documents));
	}
}
