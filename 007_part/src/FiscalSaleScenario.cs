/// <summary>
/// Sale scenario for command value 106 that runs only on a cash receipt printer controller. It
/// opens a fiscal receipt and adds four items with quantities 1 to 4, each with a value of 0.01 to
/// 0.04 after the unit argument. Quantity times value sums to 0.30 (0.01+0.04+0.09+0.16). It then
/// pays 1 in payment type 1 and closes the receipt, discarding the close output.
/// </summary>
internal sealed class FiscalSaleScenario : DeviceCommandTable
{
	public FiscalSaleScenario() : base((Warehouse.Data.DeviceCommands)106)
	{
	}

	protected override void CallObjectHandler(object obj, object[] args)
	{
		Warehouse.Business.Devices.ICashReceiptPrinterController printer = obj as Warehouse.Business.Devices.ICashReceiptPrinterController;
		if (printer == null)
		{
			return;
		}
		printer.OpenFiscal();
		printer.AddItem(LocalizedStrings.Get(1678793703), LocalizedStrings.Get(1678793715), 1d, LocalizedStrings.Get(1678792271), 0.01d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678793726), LocalizedStrings.Get(1678793674), 2d, LocalizedStrings.Get(1678792271), 0.02d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678793689), LocalizedStrings.Get(1678793637), 3d, LocalizedStrings.Get(1678792271), 0.03d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678793648), LocalizedStrings.Get(1678793660), 4d, LocalizedStrings.Get(1678792271), 0.04d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(1d, (Warehouse.Data.BasePaymentType)1, 0L);
		string str;
		printer.CloseFiscal(out str);
	}
}
