/*
 * Multi-document print dialog for promotion receipts. It supplies its own icon, title and error
 * message to the base dialog. The default currency and locale are read from and written to the
 * add-in configuration.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using static Warehouse.AdvancedOperations.Business.Configuration;

sealed class PromotionReceiptsPrintDialog : PrintMultipleDocuments
{
	public PromotionReceiptsPrintDialog(params Document[] documents)
		: base(documents) { }

	/// <summary>
	/// Getter and setter pairs map directly onto the add-in configuration's promotion-receipt
	/// properties.
	/// </summary>
	protected override Image GetDialogIcon() => FormHelper.LoadLocalImage("WarehousePromotionReceiptPrintMultipleDialog.png");
	protected override void SetDialogTitle() => DialogControl.Title = Translator.GetString("Print promotion receipts");
	protected override long GetDefaultCurrencyId() => Addin.PrintMultiplePromotionReceiptsDefaultCurrencyId;
	protected override void SetDefaultCurrencyId(long value) => Addin.PrintMultiplePromotionReceiptsDefaultCurrencyId = value;
	protected override string GetDefaultLocaleId() => Addin.PrintMultiplePromotionReceiptsDefaultLocaleId;
	protected override void SetDefaultLocaleId(string value) => Addin.PrintMultiplePromotionReceiptsDefaultLocaleId = value;
	protected override string GetErrorWhileGeneratingMessage() => Translator.GetString("There was an error while generating the promotion receipts");
}
