/*
 * Specializes the multi-document print dialog for price change protocols by supplying its icon,
 * title and generation error text. The default currency and locale are read from and written to
 * add-in configuration fields named for price change protocols, so the choice is kept apart from
 * the other document kinds.
 */
using System.Text;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Documents;

sealed class PrintMultiplePriceChangeProtocolsDialog : PrintMultipleDocuments
{
	public PrintMultiplePriceChangeProtocolsDialog(params Document[] documents)
		: base(documents) { }

	#region PrintMultipleDocuments Members

	protected override Gtk.Image GetDialogIcon()
	{
		return FormHelper.LoadLocalImage("priceChange");
	}

	protected override void SetDialogTitle()
	{
		DialogControl.Title = Translator.GetString("Price Change Protocols");
	}

	protected override long GetDefaultCurrencyId()
	{
		// Uses a setting of its own, separate from the receipt dialogs.
		return Addin.PrintMultiplePriceChangeProtocolsDefaultCurrencyId;
	}

	protected override void SetDefaultCurrencyId(long value)
	{
		Addin.PrintMultiplePriceChangeProtocolsDefaultCurrencyId = value;
	}

	protected override string GetDefaultLocaleId()
	{
		return Addin.PrintMultiplePriceChangeProtocolsDefaultLocaleId;
	}

	protected override void SetDefaultLocaleId(string value)
	{
		// Written to add-in configuration, so the next dialog of this kind starts with it.
		Addin.PrintMultiplePriceChangeProtocolsDefaultLocaleId = value;
	}

	protected override string GetErrorWhileGeneratingMessage()
	{
		return Translator.GetString("The price change protocols can not be generated, they seem to have an invalid data.");
	}

	#endregion
}
