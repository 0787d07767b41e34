/*
 * Runs a four-line fiscal sale that spreads the items over several tax groups on a cash receipt
 * printer controller. Like FiscalSampleSaleCommand, it opens the sale with OpenFiscalUSNSale using
 * the serial number plus a suffix, pays 1 in cash and closes the receipt.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class TaxGroupSaleCommand : DeviceCommandTable
{
	public TaxGroupSaleCommand () : base (DeviceCommands.TaxGroupSale)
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
		// The quantities and prices match FiscalSampleSaleCommand, 1 to 4 at 0.01 to 0.04. Here
		// the tax groups on the four lines run B, A, C, D.
		controller.AddItem (LocalizedStrings.Get (1678792978), LocalizedStrings.Get (1678792990), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.B, 0L);
		controller.AddItem (LocalizedStrings.Get (1678793200), LocalizedStrings.Get (1678793212), 2d, LocalizedStrings.Get (1678792271), 0.02, 20d, 0d, FiscalPrinterTaxGroup.A, 0L);
		controller.AddItem (LocalizedStrings.Get (1678793166), LocalizedStrings.Get (1678793178), 3d, LocalizedStrings.Get (1678792271), 0.03, 20d, 0d, FiscalPrinterTaxGroup.C, 0L);
		controller.AddItem (LocalizedStrings.Get (1678793132), LocalizedStrings.Get (1678793144), 4d, LocalizedStrings.Get (1678792271), 0.04, 20d, 0d, FiscalPrinterTaxGroup.D, 0L);
		controller.Payment (1d, BasePaymentType.Cash, 0L);
		string receiptNumber;
		controller.CloseFiscal (out receiptNumber);
	}
}
