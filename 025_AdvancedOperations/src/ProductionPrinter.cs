/*
 * Registers a printer for production operations. Each id is loaded with ComplexProduction.GetById,
 * wrapped in a ProductionProtocol, and all of them are shown together in a
 * PrintMultipleProductionProtocols dialog under the translated "Transfer protocol" caption.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
class ProductionPrinter : IOperationPrinter
{
    public OperationType SupportedType => OperationType.Production;

    public bool CanPrintOperation(SourceItemId itemId)
    {
        // Printing is offered only when purchase prices are not disabled and the user has
        // production access.
        return !PresentationDomain.CheckPurchasePricesDisabled() && BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsProduction);
    }

    public bool PrintOperations(IEnumerable<long> ids)
    {
        // Both checks are repeated here, so a direct call is refused with false.
        if(PresentationDomain.CheckPurchasePricesDisabled())
            return false;
        if(!BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsProduction))
            return false;
        return EntityPrinter.PrintOperations(ids, ComplexProduction.GetById,
                                    @as => new ProductionProtocol(@as),
                                    Translator.GetString("Transfer protocol", null),
                                    docs => new PrintMultipleProductionProtocols(docs));          
    }
}
