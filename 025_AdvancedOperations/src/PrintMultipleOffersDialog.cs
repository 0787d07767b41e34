/*
 * Specializes the multiple-document print dialog for offer receipts. It supplies the dialog icon,
 * title and error text, and maps the default currency and locale onto add-in configuration
 * settings, so the last choices carry over to the next use.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using static Warehouse.AdvancedOperations.Business.Configuration;

internal sealed class PrintMultipleOffersDialog : Warehouse.Presentation.Dialogs.PrintMultipleDocuments
{
	public PrintMultipleOffersDialog(params Warehouse.Business.Documents.Document[] documents) : base(documents)
	{
	}
	protected override Gtk.Image GetDialogIcon()
	{
		return Warehouse.Presentation.FormHelper.LoadLocalImage("Resources.OfferReceipt.png");
	}
	protected override void SetDialogTitle()
	{
		this.DialogControl.Title = Warehouse.Business.Translator.GetString("Print offer receipts", null);
	}
	/// <summary>
	/// Each default is read and written through the same add-in property, so a value set by one
	/// dialog is what the next dialog starts with.
	/// </summary>
	protected override long GetDefaultCurrencyId()
	{
		return Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleOfferReceiptsDefaultCurrencyId;
	}
	protected override void SetDefaultCurrencyId(long value)
	{
		Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleOfferReceiptsDefaultCurrencyId = value;
	}
	protected override string GetDefaultLocaleId()
	{
		return Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleOfferReceiptsDefaultLocaleId;
	}
	protected override void SetDefaultLocaleId(string value)
	{
		Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleOfferReceiptsDefaultLocaleId = value;
	}
	protected override string GetErrorWhileGeneratingMessage()
	{
		return Warehouse.Business.Translator.GetString("An error occured while generating offer receipts, please save documents manually.", null);
	}
}
