using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Prints the receipts of several sales at once; the currency and language chosen last are kept in the program's settings, for the purchase and transfer receipts too.</summary>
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

		protected override long GetDefaultCurrencyId () => BusinessDomain.AppConfiguration.PrintMultipleReceiptsDefaultCurrencyId;

		protected override void SetDefaultCurrencyId (long value)
		{
			BusinessDomain.AppConfiguration.PrintMultipleReceiptsDefaultCurrencyId = value;
		}

		protected override string GetDefaultLocaleId () => BusinessDomain.AppConfiguration.PrintMultipleReceiptsDefaultLocaleId;

		protected override void SetDefaultLocaleId (string value)
		{
			BusinessDomain.AppConfiguration.PrintMultipleReceiptsDefaultLocaleId = value;
		}

		protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the sale receipts:");
	}
}
