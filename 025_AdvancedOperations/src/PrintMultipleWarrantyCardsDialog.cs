using Warehouse.Business;
using Warehouse.Presentation;

/// <summary>
/// Same dialog as the return-note batch, but its currency and locale defaults are stored in this
/// add-in's own configuration rather than the application's.
/// </summary>
sealed class PrintMultipleWarrantyCardsDialog : Warehouse.Presentation.Dialogs.PrintMultipleDocuments
{
    public PrintMultipleWarrantyCardsDialog(params Warehouse.Business.Documents.Document[] documents) : base(documents)
    {
    }

    protected override Gtk.Image GetDialogIcon()
    {
        return FormHelper.LoadLocalImage("gtk-dialog-authentication");
    }

    protected override void SetDialogTitle()
    {
        DialogControl.Title = Translator.GetString("Print multiple warranty cards");
    }

    protected override long GetDefaultCurrencyId()
    {
        return Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleWarrantyCardsDefaultCurrencyId;
    }

    protected override void SetDefaultCurrencyId(long value)
    {
        Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleWarrantyCardsDefaultCurrencyId = value;
    }

    protected override string GetDefaultLocaleId()
    {
        return Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleWarrantyCardsDefaultLocaleId;
    }

    protected override void SetDefaultLocaleId(string value)
    {
        Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleWarrantyCardsDefaultLocaleId = value;
    }

    protected override string GetErrorWhileGeneratingMessage()
    {
        return Translator.GetString("An error occurred while generating the warranty cards:");
    }
}
