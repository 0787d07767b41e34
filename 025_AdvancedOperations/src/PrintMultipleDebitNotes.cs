/*
 * Debit-note flavor of the multiple-document print dialog, supplying its icon, title and
 * generation error text, and persisting the chosen default currency and locale in the application
 * configuration under debit-note keys, separate from the invoice settings.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class PrintMultipleDebitNotes : PrintMultipleDocuments
{
    public PrintMultipleDebitNotes(params Warehouse.Business.Documents.Document[] documents) : base(documents)
    {
    }

    protected override Image GetDialogIcon() => FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290950944));
    protected override void SetDialogTitle() => this.DialogControl.Title = Translator.GetString(StringResolver.ResolveString(-1290966485));
    /// <summary>
    /// Each getter and setter pair reads and writes the same configuration value, so a choice saved
    /// here becomes the next default.
    /// </summary>
    protected override long GetDefaultCurrencyId() => BusinessDomain.AppConfiguration.PrintMultipleDebitNotesDefaultCurrencyId;
    protected override void SetDefaultCurrencyId(long value) => BusinessDomain.AppConfiguration.PrintMultipleDebitNotesDefaultCurrencyId = value;
    protected override string GetDefaultLocaleId() => BusinessDomain.AppConfiguration.PrintMultipleDebitNotesDefaultLocaleId;
    protected override void SetDefaultLocaleId(string value) => BusinessDomain.AppConfiguration.PrintMultipleDebitNotesDefaultLocaleId = value;
    protected override string GetErrorWhileGeneratingMessage() => Translator.GetString(StringResolver.ResolveString(-1290973060));
}
