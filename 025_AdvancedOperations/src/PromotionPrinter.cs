/*
 * Provides printing for Promotion operations through the OperationPrinter extension point. Both
 * the availability check and the print call require access to "Promotions". The printing itself
 * goes to EntityPrinter, which receives the promotion loader, the receipt builder, a title and the
 * dialog factory.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class PromotionPrinter : IOperationPrinter
{
    public PromotionPrinter()
    {
    }

    public OperationType SupportedType { get { return OperationType.Promotion; } }

    public bool CanPrintOperation(SourceItemId operationId)
    {
        return BusinessDomain.RestrictionTree.HasAccess("Promotions"); //NOTE: restriction name duplicated here
    }
    public bool PrintOperations(IEnumerable<long> operationIds)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess("Promotions")) //NOTE: restriction name duplicated here
        {
            return false;
        }

        // Each id is loaded with Promotion.GetById, turned into a PromotionReceipt and shown in a
        // PromotionReceiptsPrintDialog titled "Period and time". EntityPrinter's result is
        // returned as-is.
        return EntityPrinter.PrintOperations<Promotion>(operationIds, Promotion.GetById, (promotion) => new PromotionReceipt(promotion), Translator.GetString("Period and time"), (d) => new PromotionReceiptsPrintDialog(d));
    }
}
