/*
 * Prints a daily X report and then a daily Z report on a cash receipt printer controller. Other
 * sources are ignored.
 */
using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class DailyReportsCommand : DeviceCommandTable
{
	public DailyReportsCommand () : base (DeviceCommands.DailyReports)
	{
	}

	protected override void CallObjectHandler (object source, object [] parameters)
	{
		ICashReceiptPrinterController controller = source as ICashReceiptPrinterController;
		if (controller == null)
			return;

		string report;
		Dictionary<FiscalPrinterTaxGroup, double> taxTotals;
		// The report text and the per-tax-group totals are returned but not kept, and the Z report
		// call overwrites them.
		controller.DailyXReport (false, out report, out taxTotals);
		controller.DailyZReport (false, out report, out taxTotals);
	}
}
