/*
 * Invoice flavor of the multiple-document print dialog: besides icon, title, error text and
 * persisted default currency and locale, it supplies an invoice print options widget and uses it
 * to preview, finalize and shape each invoice before output. Documents that are not InvoiceBase
 * are skipped by both the preview and the preparation step.
 */
using Warehouse.Presentation.Widgets;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Gtk;
using Warehouse.Presentation.Dialogs;

sealed class PrintMultipleInvoices : PrintMultipleDocuments
{
    /// <summary>
    /// Set only by CreatePrintSettingsWidget; the preview and preparation overrides use it, so that
    /// method has to run first.
    /// </summary>
    InvoicePrintOptions invoicePrintDialog;

    public PrintMultipleInvoices(params Document[] documents) : base(documents)
    {
    }

    protected override Image GetDialogIcon() => FormHelper.LoadLocalImage("Resources.Images.SDLinkInvoice.svg");
    protected override void SetDialogTitle() => this.DialogControl.Title = Translator.GetString("InvoicesDialogTitle");
    protected override long GetDefaultCurrencyId() => BusinessDomain.AppConfiguration.PrintMultipleInvoicesDefaultCurrencyId;
    protected override void SetDefaultCurrencyId(long value) => BusinessDomain.AppConfiguration.PrintMultipleInvoicesDefaultCurrencyId = value;
    protected override string GetDefaultLocaleId() => BusinessDomain.AppConfiguration.PrintMultipleInvoicesDefaultLocaleId;
    protected override void SetDefaultLocaleId(string value) => BusinessDomain.AppConfiguration.PrintMultipleInvoicesDefaultLocaleId = value;
    protected override string GetErrorWhileGeneratingMessage() => Translator.GetString("ErrorWhileGeneratingInvoices");

    protected override Widget CreatePrintSettingsWidget()
    {
        this.invoicePrintDialog = new InvoicePrintOptions(typeof(InvoiceBase));

        return this.invoicePrintDialog;
    }

    /// <summary>
    /// Returns false for non-invoice documents; for invoices it finalizes in preview mode, prints,
    /// then exports, with both callbacks hiding the dialog.
    /// </summary>
    protected override bool PrintPreviewDocument(Document document, long documentTypeId, string documentLayout)
    {
        if (document is not InvoiceBase invoice)
            return false;

        this.invoicePrintDialog.FinalizeInvoice(invoice, FinalizeAction.Preview, true, null);
        this.invoicePrintDialog.PrintInvoice(invoice, PreviewPrinted, documentTypeId, documentLayout);
        this.invoicePrintDialog.ExportInvoice(invoice, PreviewAdvancedCombineUpdated);

        return true;
    }

    protected override void PrepareDocumentForOutput(Document document)
    {
        if (document is not InvoiceBase invoice)
            return;

        this.invoicePrintDialog.ApplyPrintOptions(invoice);

        // Items are merged only when the combine option is checked, with the price and lot choices
        // passed through.
        if(this.invoicePrintDialog.IsCombineItemsChecked())
            invoice.CombineSameItems(this.invoicePrintDialog.IsCombinePricesChecked(), this.invoicePrintDialog.ShouldCombineLots());
    }

    void PreviewPrinted() => this.DialogControl.Hide();

    void PreviewAdvancedCombineUpdated() => this.DialogControl.Hide();
}
