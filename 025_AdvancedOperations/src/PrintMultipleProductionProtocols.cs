using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Prints the protocols of several productions at once; the currency and language chosen last
/// are the program's, as for the receipts.
/// </summary>
class PrintMultipleProductionProtocols : PrintMultipleSaleReceipts
{
	public PrintMultipleProductionProtocols (params Document [] documents)
		: base (documents)
	{
	}

	protected override Gtk.Image GetDialogIcon () => FormHelper.LoadImage ("Icons.Production32.png");

	protected override void SetDialogTitle ()
	{
		DialogControl.Title = Translator.GetString ("Print Production Protocols");
	}

	protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the production protocols:");
}
