/*
 * Registers, as an add-in extension, the printer for offer operations. Both checks depend only on
 * the user's access to the offer type. PrintOperations passes the ids to EntityPrinter, with a
 * loader by id, a receipt builder per offer and a dialog for printing several offers at once.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Mono.Addins;

[Extension ("/Warehouse/Presentation/OperationPrinter")]
sealed class OfferPrinter : IOperationPrinter
{
	/// <summary>
	/// The item key is ignored, so every item of an allowed user can be printed.
	/// </summary>
	public bool CanPrintOperation (SourceItemId itemKey)
	{
		return BusinessDomain.RestrictionTree.HasAccess (Offer.TypeKey);
	}

	public bool PrintOperations (IEnumerable<long> operationIds)
	{
		// Access is checked again so a denied call returns false and prints nothing, whatever
		// CanPrintOperation answered.
		if (!BusinessDomain.RestrictionTree.HasAccess (Offer.TypeKey))
			return false;
		
		return EntityPrinter.PrintOperations (
			operationIds, Offer.GetById, 
			o => new OfferReceipt (o),
			Translator.GetString ("OperationView"),
			(docs) => new PrintMultipleOffersDialog (docs));
	}

	public OperationType SupportedType {
		get {
			return OperationType.Offer;
		}
	}
}
