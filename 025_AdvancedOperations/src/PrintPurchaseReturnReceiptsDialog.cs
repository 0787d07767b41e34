/*
 * Prints several purchase return receipts in one run by filling in the hooks of the shared
 * multi-document print dialog: its icon, its title and its generation error text. The dialog's
 * default currency and locale are read from, and stored back into, purchase-return-receipt
 * settings on the add-in configuration.
 */
using Gtk;

using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class PrintPurchaseReturnReceiptsDialog: PrintMultipleDocuments {
	public PrintPurchaseReturnReceiptsDialog(params Warehouse.Business.Documents.Document[] documents): base(documents) { }

	protected override Gtk.Image GetDialogIcon() {
		return FormHelper.LoadLocalImage("PrintMultiplePurchaseReturnReceipts.png");
	}

	protected override void SetDialogTitle() {
		DialogControl.Title = Translator.GetString("Print multiple purchase return receipts");
	}

	/// <summary>
	/// The currency id lives in the add-in configuration, so the value set through
	/// SetDefaultCurrencyId is the one this getter returns afterwards.
	/// </summary>
	protected override long GetDefaultCurrencyId() {
		return Addin.PrintMultiplePurchaseReturnReceiptsDefaultCurrencyId;
	}

	protected override void SetDefaultCurrencyId(long value) {
		Addin.PrintMultiplePurchaseReturnReceiptsDefaultCurrencyId = value;
	}

	protected override string GetDefaultLocaleId() {
		return Addin.PrintMultiplePurchaseReturnReceiptsDefaultLocaleId;
	}

	protected override void SetDefaultLocaleId(string value) {
		Addin.PrintMultiplePurchaseReturnReceiptsDefaultLocaleId = value;
	}

	protected override string GetErrorWhileGeneratingMessage() {
		return Translator.GetString("Error while generating purchase return receipt.");
	}
}
