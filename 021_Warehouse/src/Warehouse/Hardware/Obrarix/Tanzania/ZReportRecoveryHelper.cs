/*
 * Rebuilds the fiscal device's Z-report counters from the sales stored after the last successful Z
 * report, so those reports can be resent. It loads the device registration first. It then sums
 * net, VAT and gross values per VAT group for that device's type-1 documents dated after the given
 * day, and deletes stored invoice payloads numbered past the last Z-report number. Only after that
 * does it take Counters.SyncRoot, reset the counters, fill slots A to E from the sums and commit
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
 using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix.Tanzania
{
	public static class ZReportRecoveryHelper
	{
		public static void PrepareResendZReports(DateTime lastSuccessfulZReportDate)
		{
			RegistrationResponse registrationResponse = RegistrationResponse.Load();
			// Nothing has been read or changed yet when this throws, so a missing registration
			// leaves the counters and payloads untouched.
			if (registrationResponse == null)
			{
				throw new InvalidOperationException("ZRA successful registration is required. Please register the device via Hardware Console → Sercom commands → Register.");
			}

			DataProvider provider = BusinessDomain.DataAccessProvider;
			FieldTranslationCollection fields = provider.FieldsTable;
			// The flag is set on the field collection the provider returns and is not reset here,
			// so it decides which column names GetFieldFullName yields in the query below.
			fields.UseAltNames = BusinessDomain.AppConfiguration.VATIncluded;
			// Each row holds a VAT group id followed by the summed net, VAT and gross values, and
			// rows with no VAT group are excluded. The date parameter is cut to midnight and
			// compared with a strict greater-than.
			List<ObjectsContainer<long, double, double, double>> sumsByVatGroup =
				provider.ExecuteList<ObjectsContainer<long, double, double, double>>(
					$@"SELECT t.{fields.GetFieldFullName(DataField.VATGroupID)}, SUM(t.{fields.GetFieldFullName(DataField.NetValue)}), SUM(t.{fields.GetFieldFullName(DataField.VATAmount)}), SUM(t.{fields.GetFieldFullName(DataField.GrossValue)}) 
FROM Trades t INNER JOIN Trade_Documents d ON t.IDDocument = d.ID 
WHERE 
d.Serial=@Serial AND
d.DocumentTypeID = 1 AND 
t.{fields.GetFieldFullName(DataField.VATGroupID)} IS NOT NULL AND d.Date > @Date 
GROUP BY t.{fields.GetFieldFullName(DataField.VATGroupID)}",
					new DbParam("Serial", registrationResponse.Serial),
					new DbParam("Date", lastSuccessfulZReportDate.Date));

			// The same number is computed again inside the cleanup, and it becomes the counters'
			// last created Z-report number.
			int lastZReportNumber = Counters.GetZReportNumber(lastSuccessfulZReportDate);
			// The cleanup runs outside the lock, before the counters are reloaded.
			CleanupInvoicePayloadsAfterZReport(registrationResponse.Serial, lastSuccessfulZReportDate);
			// The load, reset and commit of the counters all happen under one lock, so no other
			// holder of SyncRoot sees a half-reset state.
			lock (Counters.SyncRoot)
			{
				Counters counters = Counters.Load(registrationResponse);

				// align with real ZRA Z-report number
				counters.LastCreatedZReportNumber = lastZReportNumber;
				// The time is forced to the end of that day. For example, a value of 10:15 on some
				// day becomes 23:59:59 of the same day.
				counters.LastZReportSent = new DateTime(lastSuccessfulZReportDate.Year, lastSuccessfulZReportDate.Month, lastSuccessfulZReportDate.Day, 23, 59, 59);

				// start building Z report from zero
				counters.GrossSales = 0;
				// The net and tax fields are reset only for A, B and C, because D and E carry
				// gross totals alone.
				counters.TotalGrossA = 0;
				counters.TotalNetA = 0;
				counters.TotalTaxA = 0;
				counters.TotalGrossB = 0;
				counters.TotalNetB = 0;
				counters.TotalTaxB = 0;
				counters.TotalGrossC = 0;
				counters.TotalNetC = 0;
				counters.TotalTaxC = 0;
				counters.TotalGrossD = 0;
				counters.TotalGrossE = 0;

				// Each VAT-group code feeds one slot. If the code is not cached or has no sum row,
				// its slot stays zero. Slot values are rounded one by one, while GrossSales adds
				// the unrounded gross. For example, 100.004 and 50.004 give slots 100.00 and 50.00
				// but a GrossSales of 150.008.
				VATGroup vatGroup = VATGroup.Cache.GetByCode("Sales @ 16%");
				if (vatGroup != null)
				{
					ObjectsContainer<long, double, double, double> byVatGroup = sumsByVatGroup.FirstOrDefault(container => container.Value1 == vatGroup.Id);
					if (byVatGroup != null)
					{
						counters.TotalNetA = Number.Round(byVatGroup.Value2, 2);
						counters.TotalTaxA = Number.Round(byVatGroup.Value3, 2);
						counters.TotalGrossA = Number.Round(byVatGroup.Value4, 2);
						counters.GrossSales += byVatGroup.Value4;
					}
				}

				vatGroup = VATGroup.Cache.GetByCode("Sales @ 8%");
				if (vatGroup != null)
				{
					ObjectsContainer<long, double, double, double> byVatGroup = sumsByVatGroup.FirstOrDefault(container => container.Value1 == vatGroup.Id);
					if (byVatGroup != null)
					{
						counters.TotalNetB = Number.Round(byVatGroup.Value2, 2);
						counters.TotalTaxB = Number.Round(byVatGroup.Value3, 2);
						counters.TotalGrossB = Number.Round(byVatGroup.Value4, 2);
						counters.GrossSales += byVatGroup.Value4;
					}
				}

				vatGroup = VATGroup.Cache.GetByCode("Sales @ 18%");
				if (vatGroup != null)
				{
					ObjectsContainer<long, double, double, double> byVatGroup = sumsByVatGroup.FirstOrDefault(container => container.Value1 == vatGroup.Id);
					if (byVatGroup != null)
					{
						counters.TotalNetC = Number.Round(byVatGroup.Value2, 2);
						counters.TotalTaxC = Number.Round(byVatGroup.Value3, 2);
						counters.TotalGrossC = Number.Round(byVatGroup.Value4, 2);
						counters.GrossSales += byVatGroup.Value4;
					}
				}

				// The 0% and exempt groups fill only their gross slots, D and E.
				vatGroup = VATGroup.Cache.GetByCode("Sales @ 0%");
				if (vatGroup != null)
				{
					ObjectsContainer<long, double, double, double> byVatGroup = sumsByVatGroup.FirstOrDefault(container => container.Value1 == vatGroup.Id);
					if (byVatGroup != null)
					{
						counters.TotalGrossD = Number.Round(byVatGroup.Value4, 2);
						counters.GrossSales += byVatGroup.Value4;
					}
				}

				vatGroup = VATGroup.Cache.GetByCode("Sales @ Exempt");
				if (vatGroup != null)
				{
					ObjectsContainer<long, double, double, double> byVatGroup = sumsByVatGroup.FirstOrDefault(container => container.Value1 == vatGroup.Id);
					if (byVatGroup != null)
					{
						counters.TotalGrossE = Number.Round(byVatGroup.Value4, 2);
						counters.GrossSales += byVatGroup.Value4;
					}
				}

				// GrossSales is rounded once here, so 150.008 becomes 150.01 and can differ by a
				// cent from the sum of the rounded slots.
				counters.GrossSales = Number.Round(counters.GrossSales, 2);
				counters.CommitChanges(registrationResponse);
			}
		}

		/// <summary>
		/// Reads the device's payloads from the invoice-payload config group with an empty key. It
		/// deletes each one whose SubKey is "INVOICE_" followed by a number greater than the
		/// Z-report number for the given date.
		/// </summary>
		private static void CleanupInvoicePayloadsAfterZReport(string deviceSerial, DateTime lastSuccessfulZReportDate)
		{
			List<CustomConfig> invoicePayloads = CustomConfig.Get(CustomConfigGroups.FiscalMachineInvoicePayloads, string.Empty, deviceSerial);
			int lastZReportNumber = Counters.GetZReportNumber(lastSuccessfulZReportDate);
			foreach (CustomConfig payloadConfig in invoicePayloads)
			{
				// Entries with no SubKey or another prefix are left alone.
				if (payloadConfig.SubKey == null || !payloadConfig.SubKey.StartsWith("INVOICE_"))
				{
					continue;
				}

				// Substring(8) skips the eight-character "INVOICE_" prefix. NumberStyles.None
				// rejects signs and spaces. With a last Z-report number of 11, "INVOICE_12" is
				// deleted, while "INVOICE_11" and "INVOICE_x" are kept.
				if (int.TryParse(payloadConfig.SubKey.Substring(8), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int invoiceReportNumber)
					&& invoiceReportNumber > lastZReportNumber)
				{
					CustomConfig.Delete(payloadConfig.Id);
				}
			}
		}
	}
}
