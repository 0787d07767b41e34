/*
 * Tests payment types on a cash receipt printer, under command value 108. It first prints one
 * single-item receipt for each base payment type, paid with 10 in that type. It then prints one
 * receipt with four items, paid with four different types.
 */
using System.Collections.Generic;

internal sealed class AllPaymentTypesScenario : DeviceCommandTable
{
	public AllPaymentTypesScenario() : base((Warehouse.Data.DeviceCommands)108)
	{
	}

	protected override void CallObjectHandler(object obj, object[] args)
	{
		Warehouse.Business.Devices.ICashReceiptPrinterController printer = obj as Warehouse.Business.Devices.ICashReceiptPrinterController;
		// Any device object that is not a cash receipt printer controller is ignored.
		if (printer == null)
		{
			return;
		}
		// Item codes go up by one per receipt, so the first receipt uses 13001, the second 13002,
		// and so on.
		int itemCode = 13001;
		foreach (System.Collections.Generic.KeyValuePair<int, string> pair in Warehouse.Business.Entities.PaymentType.GetAllBaseTypePairs())
		{
			printer.OpenFiscal();
			int code = itemCode++;
			printer.AddItem(code.ToString(), pair.Value, 1d, LocalizedStrings.Get(1678792271), 10d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
			// The pair's integer key is cast directly to the payment type, so every base type gets
			// its own receipt.
			printer.Payment(10d, (Warehouse.Data.BasePaymentType)pair.Key, 0L);
			string str;
			printer.CloseFiscal(out str);
		}
		// The combined receipt adds four items and then makes payments of 10, 20, 30 and 100 in
		// types 3, 2, 4 and 1, for 160 in total.
		printer.OpenFiscal();
		printer.AddItem(LocalizedStrings.Get(1678793577), LocalizedStrings.Get(1678793589), 1d, LocalizedStrings.Get(1678792271), 10d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678793542), LocalizedStrings.Get(1678793554), 1d, LocalizedStrings.Get(1678792271), 10d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678793511), LocalizedStrings.Get(1678793523), 1d, LocalizedStrings.Get(1678792271), 10d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.AddItem(LocalizedStrings.Get(1678793478), LocalizedStrings.Get(1678793490), 1d, LocalizedStrings.Get(1678792271), 100d, 20d, 0d, (Warehouse.Data.FiscalPrinterTaxGroup)20, 0L);
		printer.Payment(10d, (Warehouse.Data.BasePaymentType)3, 0L);
		printer.Payment(20d, (Warehouse.Data.BasePaymentType)2, 0L);
		printer.Payment(30d, (Warehouse.Data.BasePaymentType)4, 0L);
		printer.Payment(100d, (Warehouse.Data.BasePaymentType)1, 0L);
		string message;
		printer.CloseFiscal(out message);
	}
}
