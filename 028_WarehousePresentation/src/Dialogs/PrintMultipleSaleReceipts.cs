using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Prints the receipts of several sales at once; the currency and language chosen last are kept in the program's settings.</summary>
	public class PrintMultipleSaleReceipts : PrintMultipleDocuments
	{
		public PrintMultipleSaleReceipts (params Document [] documents)
			: base (documents)
		{
		}

		protected override Image GetDialogIcon () => FormHelper.LoadImage ("Icons.Sale32.png");

		protected override void SetDialogTitle ()
		{
			DialogControl.Title = Translator.GetString ("Print Sale Receipts");
		}

		protected override long GetDefaultCurrencyId () => BusinessDomain.AppConfiguration.PrintMultipleSaleReceiptsDefaultCurrencyId;

		protected override void SetDefaultCurrencyId (long value)
		{
			BusinessDomain.AppConfiguration.PrintMultipleSaleReceiptsDefaultCurrencyId = value;
		}

		protected override string GetDefaultLocaleId () => BusinessDomain.AppConfiguration.PrintMultipleSaleReceiptsDefaultLocaleId;

		protected override void SetDefaultLocaleId (string value)
		{
			BusinessDomain.AppConfiguration.PrintMultipleSaleReceiptsDefaultLocaleId = value;
		}

		protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the sale receipts:");
	}
}
