/*
 * Prints one test sale receipt per base payment type, then a final receipt with four items and
 * four mixed payments, on a cash receipt printer.
 */
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;

internal sealed class FiscalUsnSaleTestPage : DeviceCommandTable
{
	public FiscalUsnSaleTestPage()
		:base(DeviceCommands.FiscalReceiptTestInvoiceOperations)
	{
	}
	
	protected override void CallObjectHandler(object toExecuteParent, object[] parameters)
	{
		ICashReceiptPrinterController controller = toExecuteParent as ICashReceiptPrinterController;
		
		if (controller == null)
		{
			return;
		}
		
		string serialNumber;
		string workingDate;
		// Only serialNumber is used afterwards; workingDate is later overwritten by CloseFiscal.
		controller.GetSerialNumbers(out serialNumber, out workingDate);

		// Receipt numbers are the serial number, a dash and a seven-digit counter, e.g. serial S
		// gives S-0000001 for the first receipt. Item codes start at 13001.
		int counter = 1;
		int itemCounter = 13001;
		// Each receipt sells one item named after the payment type and pays 10 with that type.
		foreach (var pair in PaymentType.GetAllBaseTypePairs())
		{
			controller.OpenFiscalUSNSale(serialNumber + "-" + (counter++).ToString().PadLeft(7, '0'));
			controller.AddItem((itemCounter++).ToString(), pair.Value, 1, "Pcs", 10, 20, 0, FiscalPrinterTaxGroup.None, 0);
			controller.Payment(10, (BasePaymentType) pair.Key, 0);
			controller.CloseFiscal(out workingDate);
		}
		
		// After the loop, counter already holds the next number, so it is used without
		// incrementing.
		controller.OpenFiscalUSNSale(serialNumber + "-" + counter.ToString().PadLeft(7, '0'));
		controller.AddItem("Product10", "Discount - discount group 1", 1, "Pcs", 10, 20, 0, FiscalPrinterTaxGroup.None, 0);
		controller.AddItem("Product11", "Surcharge - discount group 1", 1, "Pcs", 10, 20, 0, FiscalPrinterTaxGroup.None, 0);
		controller.AddItem("Product12", "Discount - discount group 2", 1, "Pcs", 10, 20, 0, FiscalPrinterTaxGroup.None, 0);
		controller.AddItem("Product13", "Surcharge - discount group 2", 1, "Pcs", 100, 20, 0, FiscalPrinterTaxGroup.None, 0);

		// The payments sum to 160 across card, check, coupon and cash.
		controller.Payment(10, BasePaymentType.Card, 0);
		controller.Payment(20, BasePaymentType.Check, 0);
		controller.Payment(30, BasePaymentType.Coupun, 0);
		controller.Payment(100, BasePaymentType.Cash, 0);
		
		controller.CloseFiscal(out workingDate);
	}
}
