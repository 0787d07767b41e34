/*
 * Registers as the operation printer for waste operations. Both the availability check and the
 * print call require the waste protocol right. Printing goes to EntityPrinter with Waste.GetById
 * as loader, a WasteProtocol per operation and the multiple-receipts dialog for batches.
 */
using Mono.Addins;
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class WasteOperationPrinter : IOperationPrinter
{
    public OperationType SupportedType
    {
        get { return OperationType.Waste; }
    }

    public bool CanPrintOperation(SourceItemId selectedOperation)
    {
        return BusinessDomain.RestrictionTree.HasAccess("Report.WasteProtocol");
    }

    public bool PrintOperations(IEnumerable<long> operationIds)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess("Report.WasteProtocol"))
            return false;

        return EntityPrinter.PrintOperations(operationIds, Waste.GetById,
                                             w => new WasteProtocol(w), Translator.GetString("Pri&nt "),
                                             docs => new PrintMultipleWasteReceiptsDialog(docs));
    }
}
