using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class PrintMultipleInvoicesDialog : PrintMultipleDocuments
{
  public PrintMultipleInvoicesDialog(params Warehouse.Business.Documents.Document[] documents)
    : base(documents)
  {
  }
  
  protected override Gtk.Image GetDialogIcon()
  {
    // This icon comes from FormHelper.LoadImage, while the sales order receipts dialog uses
    // LoadLocalImage for an icon with the same name.
    return FormHelper.LoadImage("print_multiple_documents_dialog_48.png");
  }

  protected override void SetDialogTitle()
  {
    DialogControl.Title = Translator.GetString("Print multiple checkouts");
  }

  /// <summary>
  /// Checkouts always default to currency id 1, and the matching setter discards the user's choice,
  /// so it is never remembered.
  /// </summary>
  protected override long GetDefaultCurrencyId()
  {
    return 1;
  }

  protected override void SetDefaultCurrencyId(long id)
  {
  }

  protected override string GetDefaultLocaleId()
  {
    // No default locale is given for checkouts, and the setter drops any selection.
    return null;
  }

  protected override void SetDefaultLocaleId(string key)
  {
  }

  protected override string GetErrorWhileGeneratingMessage()
  {
    return Translator.GetString("An error occurred while generating checkout.");
  }
}
