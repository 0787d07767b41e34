/// <summary>
/// USN scenario for command value 119 that runs only on a cash receipt printer controller. It reads
/// the serial numbers and opens a USN sale identified by the serial number plus a suffix. The sale
/// has 10 items at 12.3, is paid with 200 and is closed, keeping the close result. An annulment is
/// then opened with the same identifier, that result, a time one minute before now and the fiscal
/// memory serial, and paid with 123 (10 × 12.3). After the serial numbers are read again, a second
/// sale with another suffix is followed by a return of 2 items paid with 24.6. Each annulment or
/// return uses the result of the CloseFiscal just before it.
/// </summary>
internal sealed class FiscalUsnScenario : DeviceCommandTable
{
	public FiscalUsnScenario() : base((Warehouse.Data.DeviceCommands)119)
	{
	}

	protected override void CallObjectHandler(object obj, object[] args)
	{
		Warehouse.Business.Devices.ICashReceiptPrinterController printer = obj as Warehouse.Business.Devices.ICashReceiptPrinterController;
		if (printer == null)
		{
			return;
		}
		string serialNumber;
		string fiscalMemorySerialNumber;
		printer.GetSerialNumbers(out serialNumber, out fiscalMemorySerialNumber);
		printer.OpenFiscalUSNSale(System.String.Concat(serialNumber, LocalizedStrings.Get(1678793611)));
		printer.AddItem(LocalizedStrings.Get(1678793703), LocalizedStrings.Get(1678793715), 10d, LocalizedStrings.Get(1678792271), 12.3d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(200d, (Warehouse.Data.BasePaymentType)1, 0L);
		string result;
		printer.CloseFiscal(out result);
		System.DateTime data = System.DateTime.Now.AddMinutes(-1d);
		printer.OpenFiscalUSNAnnul(System.String.Concat(serialNumber, LocalizedStrings.Get(1678793611)), result, data, fiscalMemorySerialNumber);
		printer.AddItem(LocalizedStrings.Get(1678793703), LocalizedStrings.Get(1678793715), 10d, LocalizedStrings.Get(1678792271), 12.3d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(123d, (Warehouse.Data.BasePaymentType)1, 0L);
		printer.CloseFiscal(out result);
		printer.GetSerialNumbers(out serialNumber, out fiscalMemorySerialNumber);
		printer.OpenFiscalUSNSale(System.String.Concat(serialNumber, LocalizedStrings.Get(1678793022)));
		printer.AddItem(LocalizedStrings.Get(1678793703), LocalizedStrings.Get(1678793715), 10d, LocalizedStrings.Get(1678792271), 12.3d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(200d, (Warehouse.Data.BasePaymentType)1, 0L);
		printer.CloseFiscal(out result);
		data = System.DateTime.Now.AddMinutes(-1d);
		printer.OpenFiscalUSNReturn(System.String.Concat(serialNumber, LocalizedStrings.Get(1678793022)), result, data, fiscalMemorySerialNumber);
		printer.AddItem(LocalizedStrings.Get(1678793703), LocalizedStrings.Get(1678793715), 2d, LocalizedStrings.Get(1678792271), 12.3d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(24.6d, (Warehouse.Data.BasePaymentType)1, 0L);
		printer.CloseFiscal(out result);
	}
}
