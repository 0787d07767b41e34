/*
 * Plugs credit-note printing into the operation printer extension point. CanPrintOperation answers
 * per item by checking its operation type and preview access; PrintOperations turns the given
 * numbers into issued credit notes and opens a single-note or multi-note dialog, depending on how
 * many are found.
 */
using System;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using System.Linq;
using Gtk;
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business;
using Mono.Addins;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class CreditNoteOperationPrinter: IOperationPrinter
{

	#region IOperationPrinter implementation

	public Warehouse.Data.OperationType SupportedType {
		get {
			return Warehouse.Data.OperationType.CreditNote;
		}
	}

	public bool CanPrintOperation(Warehouse.Data.SourceItemId item)
	{
		var type = Warehouse.Data.OperationType.CreditNote;
		object value;
		// The operation type field takes priority over the document operation type; an item with
		// neither counts as a credit note, so only the access check decides.
		if (item.TryGetValue (Warehouse.Data.DataField.OperationType, out value) ||
			item.TryGetValue (Warehouse.Data.DataField.DocumentOperationType, out value))
			type = (Warehouse.Data.OperationType)Enum.ToObject (typeof(Warehouse.Data.OperationType), value);
		return type == Warehouse.Data.OperationType.CreditNote && BusinessDomain.RestrictionTree.HasAccess (Warehouse.AdvancedOperations.Business.Resources.RestrictedResources.OperationPreview);
	}

	public bool PrintOperations(IEnumerable<long> ops)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess (Warehouse.AdvancedOperations.Business.Resources.RestrictedResources.OperationPreview))
			return false;
		// Numbers with no issued credit note are dropped: given 5 and 6 where only 6 is found, the
		// single-note dialog opens; if none are found, nothing opens and the result is false.
		var operations = ops.Select (CreditNoteDocument.GetIssuedByNumber).Where (op => op != null).ToArray ();
		if (operations.Length == 1) {
			using (var cnp = new CreditNoteChooser2(operations[0])) {
				return cnp.Run () == ResponseType.Ok;
			}
		} else if (operations.Length > 1) {
			using (var cnp = new PrintMultipleCreditNotesDialog (operations)) {
				return cnp.Run () == ResponseType.Ok;
			}
		} else
			return false;
	}
	#endregion
}
