using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Prints the receipts of several transfers at once; the currency and language chosen last are kept in the program's settings.</summary>
	public class PrintMultipleTransferReceipts : PrintMultipleDocuments
	{
		public PrintMultipleTransferReceipts (params Document [] documents)
			: base (documents)
		{
		}

		protected override Image GetDialogIcon () => FormHelper.LoadImage ("Icons.Transfer32.png");

		protected override void SetDialogTitle ()
		{
			DialogControl.Title = Translator.GetString ("Print Transfer Receipts");
		}

		protected override long GetDefaultCurrencyId () => BusinessDomain.AppConfiguration.PrintMultipleTransferReceiptsDefaultCurrencyId;

		protected override void SetDefaultCurrencyId (long value)
		{
			BusinessDomain.AppConfiguration.PrintMultipleTransferReceiptsDefaultCurrencyId = value;
		}

		protected override string GetDefaultLocaleId () => BusinessDomain.AppConfiguration.PrintMultipleTransferReceiptsDefaultLocaleId;

		protected override void SetDefaultLocaleId (string value)
		{
			BusinessDomain.AppConfiguration.PrintMultipleTransferReceiptsDefaultLocaleId = value;
		}

		protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the transfer receipts:");
	}
}
