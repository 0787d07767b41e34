/*
 * Builds, stores and reloads a Tanzania daily Z report whose values are all held as preformatted
 * strings for the form "ztz". RegenerateFromReceipts folds a day's receipts and sales into counts,
 * per-letter tax rows and payment totals. CommitChanges saves the object as JSON in a CustomConfig
 * entry keyed by the device serial and "z" plus ZNumber. Load rebuilds the object from that same
 * key for a given day. Because ZNumber is written as yyMMdd, a regenerated report must be
 * committed before Load can find it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Tanzania;

namespace Warehouse.Hardware.Obrarix.Receipts
{
	/// <summary>
	/// Money values are kept as strings formatted with a dot decimal separator and no grouping, so
	/// they serialize and print the same in every culture.
	/// </summary>
	public class TanzaniaZReport : TanzaniaReportBase
	{
		#region Properties

		/// <summary>
		/// Set to the report day as yyMMdd; CommitChanges and Load both build the storage key as
		/// "z" + this value, so changing its format breaks reloading.
		/// </summary>
		string zNumber;

		[FormMemberMapping("ZNumber")]
		public string ZNumber
		{
			get { return zNumber; }
			set { zNumber = value; }
		}

		string previousZReportExecution;

		[FormMemberMapping("PreviousZReportExecution")]
		public string PreviousZReportExecution
		{
			get { return previousZReportExecution; }
			set { previousZReportExecution = value; }
		}

		string dailyTotalAmount;

		[FormMemberMapping("DailyTotalAmount")]
		public string DailyTotalAmount
		{
			get { return dailyTotalAmount; }
			set { dailyTotalAmount = value; }
		}

		string gross;

		[FormMemberMapping("Gross")]
		public string Gross
		{
			get { return gross; }
			set { gross = value; }
		}

		string corrections;

		[FormMemberMapping("Corrections")]
		public string Corrections
		{
			get { return corrections; }
			set { corrections = value; }
		}

		string discounts;

		[FormMemberMapping("Discounts")]
		public string Discounts
		{
			get { return discounts; }
			set { discounts = value; }
		}

		string surcharges;

		[FormMemberMapping("Surcharges")]
		public string Surcharges
		{
			get { return surcharges; }
			set { surcharges = value; }
		}

		string ticketsVoid;

		[FormMemberMapping("TicketsVoid")]
		public string TicketsVoid
		{
			get { return ticketsVoid; }
			set { ticketsVoid = value; }
		}

		string ticketsVoidTotal;

		[FormMemberMapping("TicketsVoidTotal")]
		public string TicketsVoidTotal
		{
			get { return ticketsVoidTotal; }
			set { ticketsVoidTotal = value; }
		}

		string ticketsFiscal;

		[FormMemberMapping("TicketsFiscal")]
		public string TicketsFiscal
		{
			get { return ticketsFiscal; }
			set { ticketsFiscal = value; }
		}

		string ticketsNonFiscal;

		[FormMemberMapping("TicketsNonFiscal")]
		public string TicketsNonFiscal
		{
			get { return ticketsNonFiscal; }
			set { ticketsNonFiscal = value; }
		}

		/// <summary>
		/// Starts as an empty list so RegenerateFromReceipts can Add rows directly; the setter lets
		/// JSON data replace it.
		/// </summary>
		List<TanzaniaZReportTaxDetail> taxDetails = new List<TanzaniaZReportTaxDetail>();

		[FormMemberMapping("TaxDetails")]
		public List<TanzaniaZReportTaxDetail> TaxDetails
		{
			get { return taxDetails; }
			set { taxDetails = value; }
		}

		string taxTotalTurnover;

		[FormMemberMapping("TaxTotalTurnover")]
		public string TaxTotalTurnover
		{
			get { return taxTotalTurnover; }
			set { taxTotalTurnover = value; }
		}

		string taxTotalNet;

		[FormMemberMapping("TaxTotalNet")]
		public string TaxTotalNet
		{
			get { return taxTotalNet; }
			set { taxTotalNet = value; }
		}

		string taxTotalVat;

		[FormMemberMapping("TaxTotalVat")]
		public string TaxTotalVat
		{
			get { return taxTotalVat; }
			set { taxTotalVat = value; }
		}

		string taxTotalExemptTurnover;

		[FormMemberMapping("TaxTotalExemptTurnover")]
		public string TaxTotalExemptTurnover
		{
			get { return taxTotalExemptTurnover; }
			set { taxTotalExemptTurnover = value; }
		}

		List<TanzaniaReportPaymentDetail> paymentDetails = new List<TanzaniaReportPaymentDetail>();

		[FormMemberMapping("PaymentDetails")]
		public List<TanzaniaReportPaymentDetail> PaymentDetails
		{
			get { return paymentDetails; }
			set { paymentDetails = value; }
		}

		string firstReceiptDateTime;

		[FormMemberMapping("FirstReceiptDateTime")]
		public string FirstReceiptDateTime
		{
			get { return firstReceiptDateTime; }
			set { firstReceiptDateTime = value; }
		}

		string lastReceiptDateTime;

		[FormMemberMapping("LastReceiptDateTime")]
		public string LastReceiptDateTime
		{
			get { return lastReceiptDateTime; }
			set { lastReceiptDateTime = value; }
		}

		string totalGrossA;

		[FormMemberMapping("TotalGrossA")]
		public string TotalGrossA
		{
			get { return totalGrossA; }
			set { totalGrossA = value; }
		}

		string totalNetA;

		[FormMemberMapping("TotalNetA")]
		public string TotalNetA
		{
			get { return totalNetA; }
			set { totalNetA = value; }
		}

		string totalTaxA;

		[FormMemberMapping("TotalTaxA")]
		public string TotalTaxA
		{
			get { return totalTaxA; }
			set { totalTaxA = value; }
		}

		string totalGrossB;

		[FormMemberMapping("TotalGrossB")]
		public string TotalGrossB
		{
			get { return totalGrossB; }
			set { totalGrossB = value; }
		}

		string totalNetB;

		[FormMemberMapping("TotalNetB")]
		public string TotalNetB
		{
			get { return totalNetB; }
			set { totalNetB = value; }
		}

		string totalTaxB;

		[FormMemberMapping("TotalTaxB")]
		public string TotalTaxB
		{
			get { return totalTaxB; }
			set { totalTaxB = value; }
		}

		string totalGrossC;

		[FormMemberMapping("TotalGrossC")]
		public string TotalGrossC
		{
			get { return totalGrossC; }
			set { totalGrossC = value; }
		}

		string totalNetC;

		[FormMemberMapping("TotalNetC")]
		public string TotalNetC
		{
			get { return totalNetC; }
			set { totalNetC = value; }
		}

		string totalTaxC;

		[FormMemberMapping("TotalTaxC")]
		public string TotalTaxC
		{
			get { return totalTaxC; }
			set { totalTaxC = value; }
		}

		string totalGrossD;

		[FormMemberMapping("TotalGrossD")]
		public string TotalGrossD
		{
			get { return totalGrossD; }
			set { totalGrossD = value; }
		}

		string totalGrossE;

		[FormMemberMapping("TotalGrossE")]
		public string TotalGrossE
		{
			get { return totalGrossE; }
			set { totalGrossE = value; }
		}

		#endregion

		#region ReadOnly Properties

		public override string Name
		{
			get { return Translator.GetString("Z Report"); }
		}


		public override string DefaultFileFormat
		{
			// Built from the translated Name, so the default file name changes with the UI
			// language.
			get { return this.Name + ".xml"; }
		}



		public override string FormName
		{
			get
			{
				return "ztz";
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Passes a null registration to the base; the other constructor carries the device's
		/// registration through.
		/// </summary>
		public TanzaniaZReport() : base(null) { }

		public TanzaniaZReport(RegistrationResponse registrationInfo) : base(registrationInfo) { }


		#endregion


		#region Methods

		public override object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares the TaxDetails and PaymentDetails
			// lists with the original.
			return this.MemberwiseClone();
		}


		public void CommitChanges(RegistrationResponse registration)
		{
			// Looks up or creates the entry under the same category, serial and "z" + ZNumber key
			// that Load queries, so ZNumber must be set before calling.
			var config = Business.Entities.CustomConfig.GetOrNew("tz-zreport",
				string.Empty,
				registration.Serial,
				"z" + this.ZNumber, null, null,
				"DINTERIM");

			// The entry is written only when SetJsonData reports a change, which avoids a commit
			// when the stored JSON is already current.
			if (config.SetJsonData(this))
				config.CommitChanges();
        }


		/// <summary>The Z report kept for the registration's device on the day (yyyy-MM-dd), or null.</summary>
		public static TanzaniaZReport Load(RegistrationResponse registration, string date)
		{
			// ParseExact throws a FormatException for anything other than yyyy-MM-dd, so callers
			// must pass the date in exactly that shape.
			DateTime day = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			// Re-encodes the day as yyMMdd to match ZNumber; if no entry exists, FirstOrDefault
			// gives null and the method returns null.
			return Business.Entities.CustomConfig.Get("tz-zreport", string.Empty, registration.Serial, "z" + day.ToString("yyMMdd"))
				.FirstOrDefault()?.GetJsonData<TanzaniaZReport>();
		}

		public static TanzaniaZReport RegenerateFromReceipts(RegistrationResponse registration,
			DateTime date,
			List<ECRReceipt> receipts, 
			List<Sale> sales)
		{
			// With no receipts there is nothing to report, so the caller gets null rather than a
			// zeroed report.
			if (receipts == null || receipts.Count == 0)
				return null;

			// A dot decimal separator and no group separator make F2 give, for example, 1234.5 as
			// "1234.50" in every culture.
			var customFormat = new NumberFormatInfo();
			customFormat.NumberDecimalSeparator = ".";
			customFormat.NumberGroupSeparator = string.Empty;

			// Figure out conters for the day
			int fiscalReceipts = receipts.Count(e => e.ReceiptType == ECRReceiptType.FiscalReceipt);


			// Calculate discount value based on the sale discounts
			var discounts = Number.Round(sales.Sum(e => e.Details.Sum(f => f.DiscountValue)), 2);

			// Let us get the tax grouping made
			var taxDetails = sales.SelectMany(e => e.Details).GroupBy(e => e.VatGroup?.Id ?? 0, e => e)
				.Select(e => new
				{
					groupid = e.Key,
					TaxName = GetTaxNameFromVatGroup(e.First().VatGroup),
					TaxRate = GetTaxRateFromName(GetTaxNameFromVatGroup(e.First().VatGroup)),
					TaxAmount = e.Sum(f => Number.Round(f.TotalVAT, 2)),
					Turnover = e.Sum(f => Number.Round(f.TotalPlusVAT, 2)),
					Total = e.Sum(f => Number.Round(f.TotalWithoutVAT, 2))
				})
				.ToList();

			// Every tax letter has to be present, even without turnover
			foreach (var letter in new[] { "A", "B", "E", "D", "C" })
			{
				// Padding rows get groupid 0, which is also the key used for lines with no VAT
				// group. The exempt and non-exempt totals below are split by tax letter, so the
				// shared id does not affect them.
				if (taxDetails.All(e => e.TaxName != letter))
					taxDetails.Add(new { groupid = 0L, TaxName = letter, TaxRate = GetTaxRateFromName(letter), TaxAmount = 0.0, Turnover = 0.0, Total = 0.0 });
			}

			// And finally sort them in order
			taxDetails = taxDetails.OrderBy(e => e.TaxName).ToList();

			// Get us all the payments of all the sales
			var payments = sales.SelectMany(e => e.Payments).GroupBy(e => e.Type?.BaseType ?? BasePaymentType.Cash, e => e.Quantity)
				.ToDictionary(e => e.Key, e => e.Sum());

			// And here it is. The totals we've ALL been waiting for!
			var total = Number.Round(sales.Sum(e => e.TotalPlusVAT), 2);

			// Let us get the daily counters, 
			var counters = Counters.Load();

			var funFormat = "dd.MM.yy HH:mm:ss";
			var firstReceiptDateTime = string.Empty;
			var lastReceiptDateTime = string.Empty;
			// Each receipt's time comes from its counters; a receipt without readable counters
			// counts as DateTime.Now, so it can push the last time out to the moment of
			// regeneration.
			if (receipts.Count > 0)
			{
				DateTime custom;
				custom = receipts.Min(e => 
				{
					return Counters.TryGetReceiptCounters(e, out string z, out string r, out DateTime receiptDate) ? receiptDate : DateTime.Now;
				});
				firstReceiptDateTime = custom.ToString(funFormat);
				custom = receipts.Max(e =>
				{
					return Counters.TryGetReceiptCounters(e, out string z, out string r, out DateTime receiptDate) ? receiptDate : DateTime.Now;
				});
				lastReceiptDateTime = custom.ToString(funFormat);
			}

			// Okay! Now let's start turning this junk into something meaningful
			var zReport = new TanzaniaZReport(registration);
			// The fiscal time is pinned to 23:59:59 on the report day, whatever time the report is
			// regenerated.
			zReport.FiscalDateTimeValue = date.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
			zReport.ZNumber = date.ToString("yyMMdd");
			zReport.DailyTotalAmount = total.ToString("F2", customFormat);
			// Gross comes from the stored daily counters at the moment of the call, not from the
			// sales list, so it can differ from DailyTotalAmount.
			zReport.Gross = counters.GrossSales.ToString("F2", customFormat);
			// Corrections, surcharges and void totals are always written as fixed zero values, and
			// the void and non-fiscal counts as empty strings.
			zReport.Corrections = "0.00";
			zReport.Discounts = discounts.ToString("F2", customFormat);
			zReport.Surcharges = "0.00";
			zReport.TicketsVoid = "";
			zReport.TicketsVoidTotal = "0.00";
			zReport.TicketsFiscal = fiscalReceipts.ToString(customFormat);
			zReport.TicketsNonFiscal = "";
			zReport.FirstReceiptDateTime = firstReceiptDateTime;
			zReport.LastReceiptDateTime = lastReceiptDateTime;
			// Payment types missing from the day default to "0.00". Present amounts use
			// customFormat without F2, so their decimals appear as summed. BasePaymentType.Other
			// is reported as VOUCHER and CashCard as OTHER. Payments with no type were grouped as
			// cash above.
			zReport.PaymentDetails =
				new List<TanzaniaReportPaymentDetail>()
				{
					new TanzaniaReportPaymentDetail() {PaymentType = "CASH", Amount = payments.TryGetValue( BasePaymentType.Cash, out var amt ) ? amt.ToString(customFormat) : "0.00" },
					new TanzaniaReportPaymentDetail() {PaymentType = "CARD", Amount = payments.TryGetValue( BasePaymentType.Card, out amt ) ? amt.ToString(customFormat) : "0.00" },
					new TanzaniaReportPaymentDetail() {PaymentType = "VOUCHER", Amount = payments.TryGetValue( BasePaymentType.Other, out amt ) ? amt.ToString(customFormat) : "0.00" },
					new TanzaniaReportPaymentDetail() {PaymentType = "CHEQUE", Amount = payments.TryGetValue( BasePaymentType.Cheque, out amt ) ? amt.ToString(customFormat) : "0.00" },
					new TanzaniaReportPaymentDetail() {PaymentType = "OTHER", Amount = payments.TryGetValue( BasePaymentType.CashCard, out amt ) ? amt.ToString(customFormat) : "0.00" }
				};


			// Lets clean up
			var zrep = zReport;
			// Numbers the tax rows in their sorted order. For example, if only letter A had sales,
			// the padded and sorted rows A, B, C, D, E become "1(A) 18.00", "2(B) 0.00", "3(C)
			// 0.00", and so on.
			var i = 1;

			foreach (var td in taxDetails)
			{
				// Each row copies the grouped values formatted to two decimals; the rows were
				// already sorted by letter, so the numbering follows letter order.
				zrep.TaxDetails.Add(new TanzaniaZReportTaxDetail
				{
					TaxRate = $"{i++}({td.TaxName}) {td.TaxRate.ToString("F2", customFormat)}",
					Turnover = td.Turnover.ToString("F2", customFormat),
					NetAmount = td.Total.ToString("F2", customFormat),
					TaxAmount = td.TaxAmount.ToString("F2", customFormat)
				});
			}

			// Exemption is tracked by letter. Only D and C rows are counted as exempt.
			zrep.TaxTotalTurnover = taxDetails.Where(e => !e.TaxName.IsIn("D", "C")).Sum(e => e.Turnover).ToString("F2", customFormat);
			// Taxable totals cover every row except letters D and C. For example, an A row with
			// turnover 118 and a C row with turnover 50 give TaxTotalTurnover "118.00" and
			// TaxTotalExemptTurnover "50.00".
			zrep.TaxTotalNet = taxDetails.Where(e => !e.TaxName.IsIn("D", "C")).Sum(e => e.Total).ToString("F2", customFormat);
			zrep.TaxTotalVat = taxDetails.Where(e => !e.TaxName.IsIn("D", "C")).Sum(e => e.TaxAmount).ToString("F2", customFormat);
			zrep.TaxTotalExemptTurnover = taxDetails.Where(e => e.TaxName.IsIn("D", "C")).Sum(e => e.Turnover).ToString("F2", customFormat);

			return zrep;
		}

		/// <summary>
		/// Maps a VAT group to a tax letter by its rate. A missing group or a rate of 18 or more
		/// gives A, exactly 0 gives C, and anything else gives B. For example, a rate of 8 gives B.
		/// D and E are never returned here, so they appear only as padding rows.
		/// </summary>
		static string GetTaxNameFromVatGroup(VATGroup group)
		{
			if (group == null)
				return "A";
			var vat = group.VatValue;
			// Compares with >= rather than == so any rate at or above 18 still lands on A.
			if (vat >= 18)
				return "A";
			if (vat == 0)
				return "C";
			return "B";
		}

		/// <summary>
		/// Only A carries a nonzero rate (18); every other letter, and any unknown name, gives 0,
		/// so the printed rate for B is 0.00 even when its VAT group has a nonzero rate.
		/// </summary>
		static decimal GetTaxRateFromName(string name)
		{
			switch (name)
			{
				case "A":
					return 18m;
				case "B":
					return 0;
				case "E":
					return 0;
				case "D":
					return 0;
				case "C":
					return 0;
			}
			// The fallback keeps unexpected names from throwing; they print as 0.00.
			return 0;
		}


		#endregion

	}
}
