/*
 * Adapts the shared multi-document print dialog to consignment return protocols. It supplies the
 * icon, title and error text, and keeps the chosen currency and locale in Addin settings.
 */
using Warehouse.Business.Documents;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;

sealed class ConsignmentReturnPrintDialog : PrintMultipleDocuments
{
	public ConsignmentReturnPrintDialog(params Document[] ds) : base(ds) { }
	
	protected override Gtk.Image GetDialogIcon()
	{
		return FormHelper.LoadLocalImage("AdvancedOperations.Resources.Images.Icons.printer-printer-24.png");
	}
	
	protected override void SetDialogTitle()
	{
		DialogControl.Title = Translator.GetString("Print multiple consignment return protocols");
	}
	
	/// <summary>
	/// Each getter and setter pair below reads and writes the same Addin setting. A value passed to
	/// SetDefaultCurrencyId or SetDefaultLocaleId is what the matching getter returns later.
	/// </summary>
	protected override long GetDefaultCurrencyId()
	{
		return Addin.PrintMultipleConsignmentReturnProtocolsDefaultCurrencyId;
	}
	
	protected override void SetDefaultCurrencyId(long i)
	{
		Addin.PrintMultipleConsignmentReturnProtocolsDefaultCurrencyId = i;
	}
	
	protected override string GetDefaultLocaleId()
	{
		return Addin.PrintMultipleConsignmentReturnProtocolsDefaultLocaleId;
	}
	
	protected override void SetDefaultLocaleId(string i)
	{
		Addin.PrintMultipleConsignmentReturnProtocolsDefaultLocaleId = i;
	}

	protected override string GetErrorWhileGeneratingMessage()
	{
		return Translator.GetString("Error while generating consignment return protocol for the following documents");
	}
}
