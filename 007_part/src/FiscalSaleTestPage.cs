/*
 * Runs a fixed test fiscal receipt on a cash receipt printer instead of dispatching the command
 * through reflection.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class FiscalSaleTestPage : DeviceCommandTable
{
	public FiscalSaleTestPage()
		:base(DeviceCommands.FiscalReceiptTest)
	{
	}
	
	protected override void CallObjectHandler(object toExecuteParent, object[] parameters)
	{
		// Drivers that are not cash receipt printers make this a silent no-op.
		ICashReceiptPrinterController controller = toExecuteParent as ICashReceiptPrinterController;
		
		if (controller == null)
		{
			return;
		}
		
		controller.OpenFiscal();
		
		// Under the AddItem page's field order (quantity third, price fifth), these four lines
		// total 1×0.01 + 2×0.02 + 3×0.03 + 4×0.04 = 0.30.
		controller.AddItem("Example_01", "Positive Item 01", 1, "Pcs", 0.01, 20, 0, FiscalPrinterTaxGroup.GroupA, 0);
		controller.AddItem("Example_02", "Positive Item 02", 2, "Pcs", 0.02, 20, 0, FiscalPrinterTaxGroup.GroupB, 0);
		controller.AddItem("Example_03", "Positive Item 03", 3, "Pcs", 0.03, 20, 0, FiscalPrinterTaxGroup.GroupC, 0);
		controller.AddItem("Example_04", "Positive Item 04", 4, "Pcs", 0.04, 20, 0, FiscalPrinterTaxGroup.GroupD, 0);
		
		// The cash payment of 1.0 exceeds the 0.30 total.
		controller.Payment(1.0, BasePaymentType.Cash, 0);
		
		string fiscalNumber;
		// The returned fiscal number is discarded.
		controller.CloseFiscal(out fiscalNumber);
	}
}
