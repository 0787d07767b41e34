/*
 * Marks a credit note as the international variant: it reuses CreditNoteDocument, reports the
 * translated "CreditNote" name, selects the "CreditNote" form and reports that it cannot ask the
 * user before printing.
 */
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;

internal sealed class InternationalCreditNoteDocument : Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument
{
	public override string Name => Translator.GetString("CreditNote");

	public override string FormName => "CreditNote";

	public override bool IsInternational => true;

	public override bool CanAskUserBeforePrint => false;
}
