/*
 * Runs a fiscal receipt of fifty items on a cash receipt printer controller, then pays in cash and
 * closes the receipt. Sources that are not such controllers are ignored.
 */
using System.Globalization;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class BulkItemSaleCommand : DeviceCommandTable
{
	public BulkItemSaleCommand () : base (DeviceCommands.BulkItemSale)
	{
	}

	protected override void CallObjectHandler (object source, object [] parameters)
	{
		ICashReceiptPrinterController controller = source as ICashReceiptPrinterController;
		if (controller == null)
			return;

		// The empty group separator keeps the codes as plain digits, for example 12000.
		NumberFormatInfo format = new NumberFormatInfo { NumberGroupSeparator = string.Empty };
		controller.OpenFiscal ();
		// Fifty lines: codes run from 12000 to 12049, and name suffixes run from 1 to 50.
		for (int index = 0; index < 50; index++) {
			string code = (12000 + index).ToString (format);
			string name = LocalizedStrings.Get (1678791837) + (index + 1).ToString ();
			controller.AddItem (code, name, 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		}
		controller.Payment (1d, BasePaymentType.Cash, 0L);
		string receiptNumber;
		controller.CloseFiscal (out receiptNumber);
	}
}
