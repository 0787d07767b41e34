/*
 * Prints a fixed non-fiscal test receipt on a cash receipt printer instead of dispatching through
 * reflection.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class NonFiscalTestPage : DeviceCommandTable
{
	public NonFiscalTestPage()
		:base(DeviceCommands.FiscalNonFiscalPrintTest)
	{
	}
	
	protected override void CallObjectHandler(object toExecuteParent, object[] parameters)
	{
		// Drivers that are not cash receipt printers cause nothing to happen.
		ICashReceiptPrinterController controller = toExecuteParent as ICashReceiptPrinterController;
		
		if (controller == null)
		{
			return;
		}
		
		// Seven 20-character lines are printed between the open and close calls.
		controller.OpenNonFiscal(false);
		
		controller.PrintTextNonFiscal("AAAAAAAAAAAAAAAAAAAA");
		controller.PrintTextNonFiscal("BBBBBBBBBBBBBBBBBBBB");
		controller.PrintTextNonFiscal("CCCCCCCCCCCCCCCCCCCC");
		controller.PrintTextNonFiscal("DDDDDDDDDDDDDDDDDDDD");
		controller.PrintTextNonFiscal("EEEEEEEEEEEEEEEEEEEE");
		controller.PrintTextNonFiscal("FFFFFFFFFFFFFFFFFFFF");
		controller.PrintTextNonFiscal("GGGGGGGGGGGGGGGGGGGG");
		
		controller.CloseNonFiscal();
	}
}
