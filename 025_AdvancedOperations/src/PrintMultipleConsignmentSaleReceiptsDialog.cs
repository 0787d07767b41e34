/*
 * Specializes the multi-document print dialog for consignment sale receipts by supplying its icon,
 * title and generation error text. The default currency and locale are kept in add-in
 * configuration fields of their own, so this dialog recalls its own choices apart from the other
 * print dialogs.
 */
using System.Text;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class PrintMultipleConsignmentSaleReceiptsDialog : PrintMultipleDocuments
{
	public PrintMultipleConsignmentSaleReceiptsDialog(params Document[] documents)
		: base(documents) { }

	#region PrintMultipleDocuments Members

	protected override Gtk.Image GetDialogIcon()
	{
		return FormHelper.LoadLocalImage("consignmentSaleCashReceipts");
	}

	protected override void SetDialogTitle()
	{
		DialogControl.Title = Translator.GetString("Cash Payment Receipts");
	}

	protected override long GetDefaultCurrencyId()
	{
		// Backed by a setting used only for consignment sale receipts.
		return Addin.PrintMultipleConsignmentSaleReceiptsDefaultCurrencyId;
	}

	protected override void SetDefaultCurrencyId(long value)
	{
		Addin.PrintMultipleConsignmentSaleReceiptsDefaultCurrencyId = value;
	}

	protected override string GetDefaultLocaleId()
	{
		return Addin.PrintMultipleConsignmentSaleReceiptsDefaultLocaleId;
	}

	protected override void SetDefaultLocaleId(string value)
	{
		// Stored in the add-in configuration, so the value outlives this dialog instance.
		Addin.PrintMultipleConsignmentSaleReceiptsDefaultLocaleId = value;
	}

	protected override string GetErrorWhileGeneratingMessage()
	{
		return Translator.GetString("The consignment sale receipts can not be generated, they seem to have an invalid data.");
	}

	#endregion
}
