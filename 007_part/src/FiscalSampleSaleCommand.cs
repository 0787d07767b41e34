/*
 * Runs a four-line sample fiscal sale on a cash receipt printer controller. It reads the serial
 * numbers, opens the sale with OpenFiscalUSNSale using the serial number plus a localized suffix,
 * adds the items in the default tax group, pays in cash and closes the receipt.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class FiscalSampleSaleCommand : DeviceCommandTable
{
	public FiscalSampleSaleCommand () : base (DeviceCommands.FiscalSampleSale)
	{
	}

	protected override void CallObjectHandler (object source, object [] parameters)
	{
		ICashReceiptPrinterController controller = source as ICashReceiptPrinterController;
		if (controller == null)
			return;

		string serialNumber;
		string fiscalMemoryNumber;
		controller.GetSerialNumbers (out serialNumber, out fiscalMemoryNumber);
		controller.OpenFiscalUSNSale (serialNumber + LocalizedStrings.Get (1678793611));
		// Line n has quantity n and price n × 0.01, for n from 1 to 4. For example, the fourth
		// line is quantity 4 at price 0.04.
		controller.AddItem (LocalizedStrings.Get (1678793703), LocalizedStrings.Get (1678793715), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678793726), LocalizedStrings.Get (1678793674), 2d, LocalizedStrings.Get (1678792271), 0.02, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678793689), LocalizedStrings.Get (1678793637), 3d, LocalizedStrings.Get (1678792271), 0.03, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678793648), LocalizedStrings.Get (1678793660), 4d, LocalizedStrings.Get (1678792271), 0.04, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		// The cash payment is a fixed 1 and is not derived from the item lines.
		controller.Payment (1d, BasePaymentType.Cash, 0L);
		string receiptNumber;
		controller.CloseFiscal (out receiptNumber);
	}
}
