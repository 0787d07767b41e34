/*
 * Serves the daily Z report over HTTP. GET returns the stored report for a day, or rebuilds one
 * from that day's receipts. POST first runs the daily Z report on the receipt printer and then
 * does the same lookup. Both paths load the registration, read the day's receipts for its device
 * serial ordered by receipt id, and turn them into sales through OperationsByReceiptId.
 * BuildZReportResponse then shapes the answer, with BuildZReportItems giving one item per sale
 * line. Any exception is logged and answered with 500 carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;
using Warehouse.Server.TZVFDRest.Models;

namespace Warehouse.Server.TZVFDRest.Controllers
{
	public partial class ZReportsController : ApiController
	{
		/// <summary>
		/// Tax codes are resolved from the string table on each access; CalculateTaxCode picks one
		/// per sale line, and GetRateFromTaxCode maps a code back to a rate.
		/// </summary>
		private static string TAX_CODE_STANDARD => StringResolver.Lookup(-1335702693);
		private static string TAX_CODE_ELECTRONIC => StringResolver.Lookup(-1335702717);
		private static string TAX_CODE_TELECOM => StringResolver.Lookup(-1335702709);
		private static string TAX_CODE_ACCOMMODATION => StringResolver.Lookup(-1335702669);
		private static string TAX_CODE_EXEMPT => StringResolver.Lookup(-1335702661);

		/// <summary>
		/// Event labels that only the POST path tracks: failure when the printer step fails or an
		/// exception is thrown, checked when a report is returned.
		/// </summary>
		private static string TrackingCategory => StringResolver.Lookup(-1335719565);
		private static string FiscalCategory => StringResolver.Lookup(-1335721587);
		private static string TrackingActionFailure => StringResolver.Lookup(-1335692178);
		private static string TrackingActionChecked => StringResolver.Lookup(-1335692159);

		/// <summary>
		/// Returns the saved Z-report for the given date (YYYY-MM-DD, default = yesterday),
		/// or one regenerated from the receipts of that day. 404 if there are no receipts.
		/// No printer call.
		/// </summary>
		[HttpGet]
		[Route("zreports")]
		public IHttpActionResult GetZReport(string date = null)
		{
			RegistrationResponse regInfo;
			try
			{
				// DateTime.TryParse follows the current culture, so other formats it accepts also
				// pass; an empty or missing date falls back to yesterday.
				DateTime targetDate;
				if (string.IsNullOrEmpty(date))
					targetDate = DateTime.Today.AddDays(-1);
				else if (!DateTime.TryParse(date, out targetDate))
					return BadRequest("Invalid date format. Use YYYY-MM-DD.");

				// The registration may be null; then no stored report is looked up, and receipts
				// are queried with a null device serial.
				regInfo = LoadRegistrationInfo();

				// Stored reports are keyed by the day in yyyy-MM-dd form, so any time part of the
				// parsed date does not affect the lookup.
				var report = regInfo != null
					? TanzaniaZReport.Load(regInfo, targetDate.ToString("yyyy-MM-dd"))
					: null;

				if (report != null)
				{
					// Even for a stored report the sales are read, so the response's item lines
					// come from the day's receipts in the database.
					var sales = OperationsByReceiptId(
						ECRReceipt.Get(
							receiptTPType: null,
							count: null,
							deviceSerial: regInfo?.Serial,
							deviceOperator: null,
							fiscalCode: null,
							startDate: targetDate,
							endDate: targetDate)
						.OrderBy(r => r.ReceiptId)
						.ToList());

					// A stored report is answered with printed false and saved true.
					return Ok(BuildZReportResponse(report, regInfo, StringResolver.Lookup(-1335719196), StringResolver.Lookup(-1335721675), sales, false, null, true));
				}

				// No saved report: regenerate it from the receipts in the database
				var receipts = ECRReceipt.Get(
						receiptTPType: null,
						count: null,
						deviceSerial: regInfo?.Serial,
						deviceOperator: null,
						fiscalCode: null,
						startDate: targetDate,
						endDate: targetDate)
					.OrderBy(r => r.ReceiptId)
					.ToList();

				// Only this rebuild path answers 404, and only when the day has no receipts; the
				// code in the body carries the day as yyyyMMdd.
				if (receipts.Count == 0)
					return Content(HttpStatusCode.NotFound,
						new TripleValue<string, string, int>($"ZREPORT_NOT_FOUND_{targetDate:yyyyMMdd}", "Z-Report pending", 404));

				// The same sales list is used to rebuild the report and to fill the response
				// items, so the sales are loaded once.
				var regeneratedSales = OperationsByReceiptId(receipts);
				var regenerated = TanzaniaZReport.RegenerateFromReceipts(regInfo, targetDate, receipts, regeneratedSales);

				return Ok(BuildZReportResponse(regenerated, regInfo, StringResolver.Lookup(-1335719196), StringResolver.Lookup(-1335721675), regeneratedSales, false, null, false));
			}
			catch (Exception ex)
			{
				// Errors from parsing, the database or rebuilding the report all end here as 500
				// with the exception message; no event is tracked on this path.
				ErrorHandling.LogException(ex);
				return Content(HttpStatusCode.InternalServerError,
					new TripleValue<int, string, string>(500, "INTERNAL_ERROR", ex.Message));
			}
		}

		/// <summary>
		/// Runs the daily fiscal closure (Z-report, device command 81) on the receipt printer
		/// and returns the Z-report for the given date (YYYY-MM-DD, default = yesterday).
		/// </summary>
		[HttpPost]
		[Route("zreports")]
		public IHttpActionResult GenerateZReport([FromBody] ZReportRequest request)
		{
			RegistrationResponse regInfo;
			try
			{
				// A null body or an empty Date keeps the default of yesterday.
				var targetDate = DateTime.Today.AddDays(-1);
				if (request != null && !string.IsNullOrEmpty(request.Date))
				{
					if (!DateTime.TryParse(request.Date, out targetDate))
						return BadRequest("Invalid date format. Use YYYY-MM-DD.");
				}

				// The callback sets this captured flag only when a capable printer ran the daily Z
				// report, so printed can be true while closed stays false.
				bool closed = false;
				bool printed = BusinessDomain.DeviceManager.TryReceiptPrinterCommand(
					response =>
					{
						DeviceManagerBase deviceManager = BusinessDomain.DeviceManager;
						// The sales data controller driver is used when it implements the printer
						// interface; otherwise the cash receipt printer driver is used.
						ICashReceiptPrinterController printer = deviceManager.SalesDataControllerDriver as ICashReceiptPrinterController ?? deviceManager.CashReceiptPrinterDriver;
						string reportNumber = null;
						Dictionary<FiscalPrinterTaxGroup, double> taxAmounts = null;
						// Without a printer that supports the daily Z report nothing is closed, and
						// closed stays false.
						if (printer != null && printer.SupportedCommands.Contains(DeviceCommands.DailyZReport))
						{
							printer.DailyZReport(true, out reportNumber, out taxAmounts);
							closed = true;
						}
					},
					true,
					true,
					MessageButtons.All);

				// A failed printer command, or a day that no printer closed, is tracked and
				// answered with 500 before any report lookup happens.
				if (!printed || !closed)
				{
					BusinessDomain.FeedbackProvider.TrackEvent(
						TrackingCategory,
						FiscalCategory,
						TrackingActionFailure);
					return Content(HttpStatusCode.InternalServerError,
						new TripleValue<int, string, string>(500, "INTERNAL_ERROR", "Receipt printer: Z report failed"));
				}

				// The registration and receipts are read only after the closure has succeeded.
				regInfo = LoadRegistrationInfo();
				var receipts = ECRReceipt.Get(
						receiptTPType: null,
						count: null,
						deviceSerial: regInfo?.Serial,
						deviceOperator: null,
						fiscalCode: null,
						startDate: targetDate,
						endDate: targetDate)
					.OrderBy(r => r.ReceiptId)
					.ToList();

				// Same stored-report lookup as GET, but the receipts have already been read and
				// are passed on with null sales, so BuildZReportResponse loads the sales from
				// them.
				var report = regInfo != null
					? TanzaniaZReport.Load(regInfo, targetDate.ToString("yyyy-MM-dd"))
					: null;

				if (report != null)
				{
					BusinessDomain.FeedbackProvider.TrackEvent(
						TrackingCategory,
						FiscalCategory,
						TrackingActionChecked);

					// Printed is true on this path; saved tells a stored report apart from a
					// rebuilt one.
					return Ok(BuildZReportResponse(report, regInfo, StringResolver.Lookup(-1335721404), StringResolver.Lookup(-1335721354), null, true, receipts, true));
				}

				// A rebuilt report needs the sales to compute its totals from the receipts.
				var sales = OperationsByReceiptId(receipts);
				var regenerated = TanzaniaZReport.RegenerateFromReceipts(regInfo, targetDate, receipts, sales);

				BusinessDomain.FeedbackProvider.TrackEvent(
					TrackingCategory,
					FiscalCategory,
					TrackingActionChecked);

				return Ok(BuildZReportResponse(regenerated, regInfo, StringResolver.Lookup(-1335721404), StringResolver.Lookup(-1335721354), null, true, receipts, false));
			}
			catch (Exception ex)
			{
				// Unlike GET, an exception here is also tracked as a fiscal failure before it is
				// logged.
				BusinessDomain.FeedbackProvider.TrackEvent(
					TrackingCategory,
					FiscalCategory,
					TrackingActionFailure);
				ErrorHandling.LogException(ex);
				return Content(HttpStatusCode.InternalServerError,
					new TripleValue<int, string, string>(500, "INTERNAL_ERROR", ex.Message));
			}
		}

		private static RegistrationResponse LoadRegistrationInfo()
		{
			return RegistrationResponse.Load();
		}

		/// <summary>
		/// A null group counts as standard. A VAT value of 18 or more, for example 18 or 20, is
		/// standard, and exactly 0 is exempt. Any other value, for example 8 or a negative one,
		/// gets the electronic code.
		/// </summary>
		private static string CalculateTaxCode(VATGroup vatGroup)
		{
			if (vatGroup == null)
				return TAX_CODE_STANDARD;

			double vat = vatGroup.VatValue;

			if (vat >= 18)   return TAX_CODE_STANDARD;
			if (vat == 0)    return TAX_CODE_EXEMPT;

			return TAX_CODE_ELECTRONIC;
		}

		/// <summary>
		/// Only the standard code maps to 18; every other code, including an unknown one, gives 0.
		/// </summary>
		private static decimal GetRateFromTaxCode(string code)
		{
			if (code == TAX_CODE_STANDARD)
				return 18m;
			if (code == TAX_CODE_ELECTRONIC)
				return 0m;
			if (code == TAX_CODE_TELECOM)
				return 0m;
			if (code == TAX_CODE_ACCOMMODATION)
				return 0m;
			if (code == TAX_CODE_EXEMPT)
				return 0m;
			return 0m;
		}

		/// <summary>
		/// Loads the sale of each receipt together with its paid payments; receipts without a sale are skipped.
		/// </summary>
		private static List<Sale> OperationsByReceiptId(List<ECRReceipt> receipts)
		{
			// Receipt order is kept. Each found sale gets its receipt attached and its paid
			// payments appended to its Payments list, and receipts whose operation has no sale
			// drop out.
			return receipts
				.Select(receipt =>
				{
					Sale sale = Sale.GetById(receipt.OperationId);
					if (sale != null)
					{
						sale.Receipt = receipt;
						sale.Payments.AddRange(Payment.GetForOperation(sale, PaymentMode.Paid));
					}
					return sale;
				})
				.Where(sale => sale != null)
				.ToList();
		}

		/// <summary>
		/// The answer with a Z report: the registration's taxpayer, the report's number, day,
		/// counters, payments and tax totals, and a line per sale line of the day (of the
		/// receipts' sales when no sales are given). A report that was printed or kept answers
		/// as one made again from the receipts does.
		/// </summary>
		private static ZReportResponse BuildZReportResponse(TanzaniaZReport report, RegistrationResponse regInfo, string statusCode, string message,
			List<Sale> sales, bool printed, List<ECRReceipt> receipts, bool saved)
		{
			// Amount parses with the invariant culture and Number style, so "1,234.50" gives
			// 1234.50; null or unparsable text gives 0. Paid takes the first payment detail of the
			// given type, or 0 if there is none.
			decimal Amount(string text) => decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : 0;
			decimal Paid(string type) => Amount(report.PaymentDetails.FirstOrDefault(p => p.PaymentType == type)?.Amount);
			// A tax line reads "1(A) 18.00": its letter is in the brackets and its rate after them.
			List<VatRateTotal> vatRateTotals = report.TaxDetails.Select(tax => new VatRateTotal
			{
				Code = tax.TaxRate.Substring(tax.TaxRate.IndexOf('(') + 1, 1),
				Rate = Amount(tax.TaxRate.Substring(tax.TaxRate.IndexOf(')') + 1).Trim()),
				TotalAmount = Amount(tax.NetAmount),
				TaxAmount = Amount(tax.TaxAmount)
			}).ToList();
			// Status is always 200; statusCode and message come from the caller. Ticket counts are
			// parsed as decimals and truncated, so "12" gives 12 and bad text gives 0. One
			// vatRateTotals list fills both the net and gross rate totals.
			return new ZReportResponse
			{
				Status = 200,
				StatusCode = statusCode,
				Message = message,
				Data = new ZReportData
				{
					TaxPayerName = regInfo?.Name ?? string.Empty,
					Tin = regInfo?.TIN ?? string.Empty,
					Vrn = regInfo?.VRN ?? string.Empty,
					Uin = regInfo?.UIN ?? string.Empty,
					TaxOffice = regInfo?.TaxOffice ?? string.Empty,
					Address = regInfo?.Address ?? string.Empty,
					Street = regInfo?.Street ?? string.Empty,
					City = regInfo?.City ?? string.Empty,
					Mobile = regInfo?.Mobile ?? string.Empty,
					RegId = regInfo?.RegId ?? string.Empty,
					EfdSerial = regInfo?.Serial ?? string.Empty,
					Znum = report.ZNumber,
					Date = report.FiscalDateTimeValue.ToString("yyyy-MM-dd"),
					Time = report.FiscalDateTimeValue.ToString("HH:mm:ss"),
					RegDate = report.RegistrationDate ?? string.Empty,
					FirstReceipt = report.FirstReceiptDateTime,
					LastReceipt = report.LastReceiptDateTime,
					PaymentTypes = report.PaymentDetails.Select(p => new PaymentTypeTotal { PaymentType = p.PaymentType, Amount = Amount(p.Amount) }).ToList(),
					VatRateTotals = vatRateTotals,
					DailyTotal = Amount(report.DailyTotalAmount),
					TicketsFiscal = (int)Amount(report.TicketsFiscal),
					TicketsVoid = (int)Amount(report.TicketsVoid),
					TicketsVoidAmount = Amount(report.TicketsVoidTotal),
					Items = BuildZReportItems(sales ?? OperationsByReceiptId(receipts ?? new List<ECRReceipt>())),
					PaymentsTypes = new PaymentTypesObject { Cash = Paid("CASH"), Cheque = Paid("CHEQUE"), Ccard = Paid("CARD"), Emoney = Paid("VOUCHER"), Invoice = Paid("OTHER") },
					Discount = Amount(report.Discounts),
					Gross = Amount(report.Gross),
					GrossVatRateTotals = vatRateTotals
				}
			};
		}

		/// <summary>
		/// Each sale line becomes one item whose InvoiceId is its sale's id, so lines of one sale
		/// share it. The double values are cast to decimal; a value outside decimal's range throws,
		/// and the caller turns that into 500.
		/// </summary>
		private static List<ZReportItem> BuildZReportItems(List<Sale> sales)
		{
			return sales
				.SelectMany(sale => sale.Details.Select(detail => new ZReportItem
				{
					Quantity = (decimal)detail.Quantity,
					UnitPrice = (decimal)detail.PriceOut,
					Amount = (decimal)detail.TotalPlusVAT,
					TaxableAmount = (decimal)detail.TotalWithoutVAT,
					TaxAmount = (decimal)detail.TotalVAT,
					Discount = (decimal)detail.DiscountValue,
					TaxCode = CalculateTaxCode(detail.VatGroup),
					Name = detail.ItemName,
					InvoiceId = sale.Id
				}))
				.ToList();
		}
	}
}
