using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Prints the receipts of several transfers at once, in the currency and language the operations' receipts were last printed in.</summary>
	public class PrintMultipleTransferReceipts : PrintMultipleSaleReceipts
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

		protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the transfer receipts:");
	}
}
