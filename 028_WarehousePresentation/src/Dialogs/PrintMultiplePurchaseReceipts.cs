using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Prints the receipts of several purchases at once, in the currency and language the operations' receipts were last printed in.</summary>
	public class PrintMultiplePurchaseReceipts : PrintMultipleSaleReceipts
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

		protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the purchase receipts:");
	}
}
