using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class PrintMultipleSalesOrderReceiptsDialog : PrintMultipleDocuments
{
  public PrintMultipleSalesOrderReceiptsDialog(params Warehouse.Business.Documents.Document[] documents)
    : base(documents)
  {
  }

  protected override Gtk.Image GetDialogIcon()
  {
    return FormHelper.LoadLocalImage("print_multiple_documents_dialog_48.png");
  }

  protected override void SetDialogTitle()
  {
    DialogControl.Title = Translator.GetString("Print multiple sales order receipts");
  }

  protected override long GetDefaultCurrencyId()
  {
    // Unlike checkouts, the currency and locale chosen here are read from and written back to the
    // add-in configuration, so they persist between uses.
    return Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleSalesOrderReceiptsDefaultCurrencyId;
  }

  protected override void SetDefaultCurrencyId(long id)
  {
    Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleSalesOrderReceiptsDefaultCurrencyId = id;
  }

  protected override string GetDefaultLocaleId()
  {
    return Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleSalesOrderReceiptsDefaultLocaleId;
  }

  protected override void SetDefaultLocaleId(string key)
  {
    Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleSalesOrderReceiptsDefaultLocaleId = key;
  }

  protected override string GetErrorWhileGeneratingMessage()
  {
    return Translator.GetString("An error occurred while generating a sales order receipt.");
  }
}
