/*
 * Registers a printer for sale receipts. Each id is loaded through Sale.GetById, turned into a
 * SaleReceipt document, and the set is shown in a PrintMultipleSaleReceipts dialog captioned
 * "Sales receipt".
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
class SalePrinter : IOperationPrinter
{
    public OperationType SupportedType => OperationType.SaleReceipt;

    public bool CanPrintOperation(SourceItemId itemId)
    {
        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsSaleReceipt);
    }

    public bool PrintOperations(IEnumerable<long> ids)
    {
        // A direct call without sale-receipt access returns false and prints nothing.
        if(!BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsSaleReceipt))
            return false;
        return EntityPrinter.PrintOperations(ids, Sale.GetById,
                                    @as => new SaleReceipt(@as),
                                    Translator.GetString("Sales receipt", null),
                                    docs => new PrintMultipleSaleReceipts(docs));      
    }
}
