/// <summary>
/// Many-items scenario for command value 110 that runs only on a cash receipt printer controller.
/// It opens one fiscal receipt and adds sixteen items. There are eight distinct code and name pairs
/// with values 0.01 to 0.08 at quantity 1, then the same eight pairs again at quantity 3, so every
/// product appears twice on the receipt. The value-times-quantity sums are 0.36 for the first pass
/// and 1.08 for the second, 1.44 in all. It then pays 1 in payment type 1 and closes the receipt,
/// discarding the close output.
/// </summary>
internal sealed class ManyItemsScenario : DeviceCommandTable
{
	public ManyItemsScenario() : base((Warehouse.Data.DeviceCommands)110)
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
		printer.AddItem(LocalizedStrings.Get(1678792349), LocalizedStrings.Get(1678792041), 1d, LocalizedStrings.Get(1678792271), 0.01d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792056), LocalizedStrings.Get(1678792004), 1d, LocalizedStrings.Get(1678792271), 0.02d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791969), LocalizedStrings.Get(1678791981), 1d, LocalizedStrings.Get(1678792271), 0.03d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791952), LocalizedStrings.Get(1678791964), 1d, LocalizedStrings.Get(1678792271), 0.04d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792141), LocalizedStrings.Get(1678792153), 1d, LocalizedStrings.Get(1678792271), 0.05d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792080), LocalizedStrings.Get(1678792092), 1d, LocalizedStrings.Get(1678792271), 0.06d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791713), LocalizedStrings.Get(1678791725), 1d, LocalizedStrings.Get(1678792271), 0.07d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791928), LocalizedStrings.Get(1678791876), 1d, LocalizedStrings.Get(1678792271), 0.08d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792349), LocalizedStrings.Get(1678792041), 3d, LocalizedStrings.Get(1678792271), 0.01d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792056), LocalizedStrings.Get(1678792004), 3d, LocalizedStrings.Get(1678792271), 0.02d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791969), LocalizedStrings.Get(1678791981), 3d, LocalizedStrings.Get(1678792271), 0.03d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791952), LocalizedStrings.Get(1678791964), 3d, LocalizedStrings.Get(1678792271), 0.04d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792141), LocalizedStrings.Get(1678792153), 3d, LocalizedStrings.Get(1678792271), 0.05d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678792080), LocalizedStrings.Get(1678792092), 3d, LocalizedStrings.Get(1678792271), 0.06d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791713), LocalizedStrings.Get(1678791725), 3d, LocalizedStrings.Get(1678792271), 0.07d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678791928), LocalizedStrings.Get(1678791876), 3d, LocalizedStrings.Get(1678792271), 0.08d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(1d, (Warehouse.Data.BasePaymentType)1, 0L);
		string str;
		printer.CloseFiscal(out str);
	}
}
