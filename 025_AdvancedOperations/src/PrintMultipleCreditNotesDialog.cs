using Warehouse.Business;
using Warehouse.Presentation;

/// <summary>
/// The dialog behaviour comes from the base class; these overrides only supply the icon, title,
/// error text and where the default currency and locale are remembered.
/// </summary>
sealed class PrintMultipleCreditNotesDialog : Warehouse.Presentation.Dialogs.PrintMultipleDocuments
{
    public PrintMultipleCreditNotesDialog(params Warehouse.Business.Documents.Document[] documents) : base(documents)
    {
    }

    protected override Gtk.Image GetDialogIcon()
    {
        return FormHelper.LoadLocalImage("gtk-doc");
    }

    protected override void SetDialogTitle()
    {
        DialogControl.Title = Translator.GetString("Print multiple return notes");
    }

    /// <summary>
    /// Defaults live in the application configuration, so changing them here affects every later
    /// return-note batch.
    /// </summary>
    protected override long GetDefaultCurrencyId()
    {
        return BusinessDomain.AppConfiguration.PrintMultipleCreditNotesDefaultCurrencyId;
    }

    protected override void SetDefaultCurrencyId(long value)
    {
        BusinessDomain.AppConfiguration.PrintMultipleCreditNotesDefaultCurrencyId = value;
    }

    protected override string GetDefaultLocaleId()
    {
        return BusinessDomain.AppConfiguration.PrintMultipleCreditNotesDefaultLocaleId;
    }

    protected override void SetDefaultLocaleId(string value)
    {
        BusinessDomain.AppConfiguration.PrintMultipleCreditNotesDefaultLocaleId = value;
    }

    protected override string GetErrorWhileGeneratingMessage()
    {
        return Translator.GetString("An error occurred while generating the return notes:");
    }
}
