/*
 * Specializes the multi-document print dialog for write-off receipts by supplying its icon, title
 * and generation error text. The default currency and locale are stored in add-in configuration
 * fields named for write-off receipts, so each print dialog kind remembers its own selection.
 */
using System.Text;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class PrintMultipleWriteOffReceiptsDialog : PrintMultipleDocuments
{
	public PrintMultipleWriteOffReceiptsDialog(params Document[] documents)
		: base(documents) { }

	#region PrintMultipleDocuments Members

	protected override Gtk.Image GetDialogIcon()
	{
		return FormHelper.LoadLocalImage("writeOffReceipt");
	}

	protected override void SetDialogTitle()
	{
		DialogControl.Title = Translator.GetString("Write Off Receipts");
	}

	protected override long GetDefaultCurrencyId()
	{
		// Uses a setting dedicated to write-off receipts.
		return Addin.PrintMultipleWriteOffReceiptsDefaultCurrencyId;
	}

	protected override void SetDefaultCurrencyId(long value)
	{
		Addin.PrintMultipleWriteOffReceiptsDefaultCurrencyId = value;
	}

	protected override string GetDefaultLocaleId()
	{
		return Addin.PrintMultipleWriteOffReceiptsDefaultLocaleId;
	}

	protected override void SetDefaultLocaleId(string value)
	{
		// Persisted in the add-in configuration rather than on the dialog.
		Addin.PrintMultipleWriteOffReceiptsDefaultLocaleId = value;
	}

	protected override string GetErrorWhileGeneratingMessage()
	{
		return Translator.GetString("The write off receipts can not be generated, they seem to have an invalid data.");
	}

	#endregion
}
