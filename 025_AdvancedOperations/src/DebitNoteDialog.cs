/*
 * Specializes the invoice printing dialog for debit notes, built from purchases, from one debit
 * note, or from a ready document. Its overrides choose the title and decide whether sales may be
 * added. Before finalizing, it gives the debit note default paid payments and stores a sale
 * created from it in docxOperation, then lets the base confirmation run.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

internal sealed class DebitNoteDialog : InvoiceDialogBase
{
    public DebitNoteDialog(IList<Purchase> p) : base(new DebitNoteDocument(p), p, false)
    {
    }

    public DebitNoteDialog(DebitNote p) : base(new DebitNoteDocument(p), new List<Operation>() { p }, false)
    {
    }

    public DebitNoteDialog(DebitNoteDocument p) : base(p, null, false)
    {
    }

    protected override bool HasSales => operations.OfType<DebitNote>().Any();

    protected override bool HasOperations => operations.Count > 0;

    /// <summary>
    /// Adding sales is allowed only while no purchase is among the operations.
    /// </summary>
    protected override bool CanAddSales => !operations.OfType<Purchase>().Any();

    protected override Image LoadTitleImage() => FormHelper.LoadLocalImage("printPDF.png");

    protected override void UpdateTitle()
    {
        // With any debit note present the title is the invoice one, and all-purchase operations
        // give the receipt title. An empty list falls through to the purchase invoice title.
        if (HasOperations)
        {
            DialogControl.Title = operations.OfType<DebitNote>().Any()
                ? Translator.GetString("Print debit note invoice")
                : Translator.GetString("Print debit note receipt");

            return;
        }

        DialogControl.Title = Translator.GetString("Print purchase invoice");
    }

    protected override string GetDialogName() => Translator.GetString("Balance");

    protected override bool ConfirmFinalize(FinalizeAction next)
    {
        var debitNote = ((DebitNoteDocument)detailsDocument).DebitNote;
        if (debitNote != null)
        {
            // Payments are filled in only when there are none, so a note that already has payments
            // keeps them.
            if (debitNote.Payments.Count == 0)
            {
                debitNote.Payments.AddRange(Payment.GetForOperation(debitNote, PaymentMode.Paid));
            }

            // The sale is created after the payments are in place, so it is built from a note that
            // has them.
            docxOperation = debitNote.CreateSale(false);
        }

        return base.ConfirmFinalize(next);
    }
}
