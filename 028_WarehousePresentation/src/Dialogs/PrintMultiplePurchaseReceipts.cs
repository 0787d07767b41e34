using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Prints the receipts of several purchases at once; the currency and language chosen last are kept in the program's settings.</summary>
	public class PrintMultiplePurchaseReceipts : PrintMultipleDocuments
	{
		public PrintMultiplePurchaseReceipts (params Document [] documents)
			: base (documents)
		{
		}

		protected override Image GetDialogIcon () => FormHelper.LoadImage ("Icons.Purchase32.png");

		protected override void SetDialogTitle ()
		{
			DialogControl.Title = Translator.GetString ("Print Purchase Receipts");
		}

		protected override long GetDefaultCurrencyId () => BusinessDomain.AppConfiguration.PrintMultiplePurchaseReceiptsDefaultCurrencyId;

		protected override void SetDefaultCurrencyId (long value)
		{
			BusinessDomain.AppConfiguration.PrintMultiplePurchaseReceiptsDefaultCurrencyId = value;
		}

		protected override string GetDefaultLocaleId () => BusinessDomain.AppConfiguration.PrintMultiplePurchaseReceiptsDefaultLocaleId;

		protected override void SetDefaultLocaleId (string value)
		{
			BusinessDomain.AppConfiguration.PrintMultiplePurchaseReceiptsDefaultLocaleId = value;
		}

		protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the purchase receipts:");
	}
}
