/*
 * Registers a printer for consignment-return operations. Each requested id is loaded with
 * ConsignmentReturn.GetById, wrapped in a ConsignmentReturnProtocol document and handed to a
 * ConsignmentReturnPrintDialog, under the translated "Protocol" caption.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
class ConsignmentReturnPrinter : IOperationPrinter
{
    public OperationType SupportedType => OperationType.ConsignmentReturn;

    public bool CanPrintOperation(SourceItemId itemId)
    {
        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsConsignmentReturn);
    }

    public bool PrintOperations(IEnumerable<long> ids)
    {
        // The access check is repeated here, so a caller that skips CanPrintOperation still gets
        // false without anything being printed.
        if(!BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsConsignmentReturn))
            return false;
        // The casts to Document and DialogBase give the lambdas the base types that the generic
        // EntityPrinter call expects.
        return EntityPrinter.PrintOperations(ids, ConsignmentReturn.GetById, @as => (Document)new ConsignmentReturnProtocol(@as), Translator.GetString("Protocol", null), (Document[] docs) => (DialogBase)new ConsignmentReturnPrintDialog(docs));         
    }
}
