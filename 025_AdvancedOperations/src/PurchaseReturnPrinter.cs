/*
 * Plugs in as the printer for purchase return operations. Both the single-operation check and the
 * batch print refuse when purchase prices are disabled or when the restriction check on the
 * resolved key fails. Printing itself is handed to EntityPrinter.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component.ListView;
using Mono.Addins;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class PurchaseReturnPrinter : IOperationPrinter {
    public PurchaseReturnPrinter() {		
	}
	
	public OperationType SupportedType {
		get {
			return OperationType.PurchaseReturn;
		}
	}
	
	public bool CanPrintOperation(SourceItemId id) {
		// Purchase prices being disabled is checked before access, and either one alone blocks
		// printing.
		if(PresentationDomain.CheckPurchasePricesDisabled())
			return false;
		
		return BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291005757));
	}

    public bool PrintOperations(IEnumerable<long> ids)
    {
        // The batch print repeats the same two checks, so it refuses even when CanPrintOperation
        // was not called first.
        if (PresentationDomain.CheckPurchasePricesDisabled())
            return false;

        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291005757)))
            return false;

        // EntityPrinter receives a loader by id, a factory that wraps each return in a
        // PurchaseReturnDocument, the translated title, and a factory for the receipt print
        // dialog. Its result is returned as is.
        return EntityPrinter.PrintOperations(ids, PurchaseReturn.GetById, o => new PurchaseReturnDocument(o),
                                                Translator.GetString("Purchase return"), d => new PrintPurchaseReturnReceiptsDialog(d));
    }
}
