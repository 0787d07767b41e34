/*
 * Runs a sample fiscal sale on a cash receipt printer controller. It reads the device serial
 * numbers and opens the sale with OpenFiscalUSNSale, passing an argument built from the serial
 * number. It then adds six items, pays 1 in cash and closes the receipt. Sources that are not such
 * controllers are ignored.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class FiscalSaleCommand : DeviceCommandTable
{
	public FiscalSaleCommand () : base (DeviceCommands.FiscalSale)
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
		// The argument to OpenFiscalUSNSale is the serial number with a localized suffix appended.
		// The fiscal memory number read above is not used here.
		controller.OpenFiscalUSNSale (serialNumber + LocalizedStrings.Get (1678793611));
		// The six lines differ only in their code and name keys. Each has quantity 1, price 0.01,
		// the same unit key and the default tax group.
		controller.AddItem (LocalizedStrings.Get (1678792294), LocalizedStrings.Get (1678792306), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678792280), LocalizedStrings.Get (1678792228), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678792193), LocalizedStrings.Get (1678792205), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678792422), LocalizedStrings.Get (1678792434), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678792399), LocalizedStrings.Get (1678792411), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.AddItem (LocalizedStrings.Get (1678792372), LocalizedStrings.Get (1678792320), 1d, LocalizedStrings.Get (1678792271), 0.01, 20d, 0d, FiscalPrinterTaxGroup.Default, 0L);
		controller.Payment (1d, BasePaymentType.Cash, 0L);
		// CloseFiscal writes its out value into fiscalMemoryNumber, replacing the value read
		// earlier. That value is not used after this call.
		controller.CloseFiscal (out fiscalMemoryNumber);
	}
}
