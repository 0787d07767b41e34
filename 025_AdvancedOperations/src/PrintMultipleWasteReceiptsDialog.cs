/*
 * Adapts the shared multiple-document print dialog to waste receipts by supplying its title, icon
 * and generation-error text. The default currency and locale are read from and written to settings
 * on the add-in configuration.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Configuration = Warehouse.AdvancedOperations.Business.Configuration;
using Image = Gtk.Image;

internal sealed class PrintMultipleWasteReceiptsDialog : PrintMultipleDocuments
{
    protected override void SetDialogTitle()
    {
        DialogControl.Title = Translator.GetString("PrintMultiplePrintLabelTitle");
    }

    /// <summary>
    /// All construction is left to the base class, which receives the documents array as given.
    /// </summary>
    public PrintMultipleWasteReceiptsDialog(params Document[] documents) : base(documents)
    {

    }

    #region Overriden methods
    protected override Image GetDialogIcon()
    {
        return FormHelper.LoadLocalImage("print.png");
    }

    /// <summary>
    /// Each Get/Set pair reads and writes the same configuration property, so a value set through
    /// the dialog is what the next instance reads back.
    /// </summary>
    protected override long GetDefaultCurrencyId()
    {
        return Configuration.Addin.PrintMultipleWasteReceiptsDefaultCurrencyId;
    }

    protected override void SetDefaultCurrencyId(long value)
    {
        Configuration.Addin.PrintMultipleWasteReceiptsDefaultCurrencyId = value;
    }

    protected override string GetDefaultLocaleId()
    {
        return Configuration.Addin.PrintMultipleWasteReceiptsDefaultLocaleId;
    }

    protected override void SetDefaultLocaleId(string value)
    {
        Configuration.Addin.PrintMultipleWasteReceiptsDefaultLocaleId = value;
    }

    protected override string GetErrorWhileGeneratingMessage()
    {
        return Translator.GetString("PrintMultipleWasteReceiptsGenerationError");
    }
    #endregion
}
