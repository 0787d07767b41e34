/*
 * Prints an operator sales report on a non-fiscal receipt, covering operations dated on or after
 * the time stored under LastXReportTime, or all operations when that entry is missing or
 * unparsable. With no lines it prints a fixed no-data message and leaves the stored time alone;
 * otherwise it prints each key/value pair and, if markAsPrinted, saves a new start time.
 */
using System;
using System.Globalization;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;

internal static class ZReportPrinter
{
	private const string LastXReportTimeKey = "LastXReportTime";

	internal static void PrintZReport(ICashReceiptPrinterController printer, string title, bool markAsPrinted)
	{
		var report = new OperatorSalesReport();
		var lastXReportTime = ConfigEntry.GetByName(LastXReportTimeKey, null, null);

		// The stored time is read with the invariant culture, matching how it is written below.
		if (lastXReportTime != null && DateTime.TryParse(lastXReportTime.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var beginDateTime))
		{
			report.Filters.Add(new DataFilter(
				DataFilterLogic.GreaterOrEqual,
				DataField.OperationDate)
			{
				IsValid = true,
				Values = new object[] { beginDateTime },
				ShowColumns = true
			});
		}

		var reportLines = report.GetReportLines();

		if (reportLines.Length == 0)
		{
			printer.OpenNonFiscal(false);
			printer.PrintTitleNonFiscal(title);
			printer.PrintTextNonFiscal("No data for the selected interval");
			printer.PrintTextNonFiscal(Translator.GetString(TaxReporterReceiptHelper.Magazine_NumberOfDataSet0, null));
			printer.CloseNonFiscal();
			return;
		}
		
		// Captured before printing, so operations dated at or after this moment fall into the next
		// report.
		var now = BusinessDomain.Now;
		printer.OpenNonFiscal(false);
		printer.PrintTitleNonFiscal(title);
		foreach (var item in reportLines)
		{
			printer.PrintKeyValueNonFiscal(item.Key, item.Value, string.Empty);
		}
		printer.CloseNonFiscal();
		// Without markAsPrinted the stored start time is unchanged and the next report covers the
		// same interval again.
		if (!markAsPrinted)
			return;
		if (lastXReportTime == null)
		{
			lastXReportTime = new ConfigEntry { Key = LastXReportTimeKey };
		}
		lastXReportTime.Value = now.ToString(CultureInfo.InvariantCulture);
		lastXReportTime.CommitChanges();
	}
}
