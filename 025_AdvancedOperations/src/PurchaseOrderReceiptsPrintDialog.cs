/*
 * Specialises the multiple-document print dialog for purchase order receipts by setting its icon,
 * title and error text. It keeps the last chosen currency and locale in the add-in configuration,
 * so the next opening starts with them.
 */
using Gtk;

using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class PurchaseOrderReceiptsPrintDialog : PrintMultipleDocuments
{
    public PurchaseOrderReceiptsPrintDialog(params Document[] documents)
        : base(documents)
    {
    }

    protected override Image GetDialogIcon() => FormHelper.LoadLocalImage("Icons.Operations.32x32.png");

    protected override void SetDialogTitle() => DialogControl.Title = Translator.GetString("Print Multiple Purchase Order Receipts");

    /// <summary>
    /// Each getter and setter pair uses its own configuration property, so choices made here are
    /// separate from other multi-print dialogs.
    /// </summary>
    protected override long GetDefaultCurrencyId() => Configuration.Addin.PrintMultiplePurchaseOrderReceiptsDefaultCurrencyId;

    protected override void SetDefaultCurrencyId(long value) => Configuration.Addin.PrintMultiplePurchaseOrderReceiptsDefaultCurrencyId = value;

    protected override string GetDefaultLocaleId() => Configuration.Addin.PrintMultiplePurchaseOrderReceiptsDefaultLocaleId;

    protected override void SetDefaultLocaleId(string value) => Configuration.Addin.PrintMultiplePurchaseOrderReceiptsDefaultLocaleId = value;

    protected override string GetErrorWhileGeneratingMessage() => Translator.GetString("An error occurred while generating purchase orders receipts preview.");
}
