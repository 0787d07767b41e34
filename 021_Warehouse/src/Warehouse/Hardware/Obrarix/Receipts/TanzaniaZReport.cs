/*
 * Rebuilds a daily Z report from one day's receipts and sales, holding every figure as a
 * pre-formatted string on properties mapped to form members. RegenerateFromReceipts is the entry
 * point: it groups sale details into tax-rate rows through GetVatRate and GetVatRateId, pads the
 * rates that are missing, sums payments by base type, reads the first and last receipt times
 * through Counters, and fills a new report. CommitChanges runs afterwards on a built report and
 * stores it as JSON configuration. That record is keyed by the registration serial and ZNumber, so
 * ZNumber must be set before committing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Hardware.Obrarix.Tanzania;
using Warehouse.Data;
using Warehouse.Component;

namespace Warehouse.Hardware.Obrarix.Receipts
{
  public class TanzaniaZReport : TanzaniaReportBase
  {
     /// <summary>
     /// Every amount and count is kept as text already formatted with '.' as the decimal separator
     /// and no group separator, so readers of these properties receive the values exactly as they
     /// were written.
     /// </summary>
     private string _zNumber;
      private string _previousZReportExecution;
      private string _dailyTotalAmount;
      private string _gross;
      private string _corrections;
      private string _discounts;
      private string _surcharges;
      private string _ticketsVoid;
      private string _ticketsVoidTotal;
      private string _ticketsFiscal;
      private string _ticketsNonFiscal;
      /// <summary>
      /// Both lists start non-null, so RegenerateFromReceipts can call Add on TaxDetails without
      /// creating the list first.
      /// </summary>
      private List<TanzaniaZReportTaxDetail> _taxDetails = new List<TanzaniaZReportTaxDetail>();
      private string _taxTotalTurnover;
      private string _taxTotalNet;
      private string _taxTotalVat;
      private string _taxTotalExemptTurnover;
      private List<TanzaniaReportPaymentDetail> _paymentDetails = new List<TanzaniaReportPaymentDetail>();
      private string _firstReceiptDateTime;
      private string _lastReceiptDateTime;
      private string _totalGrossA;
      private string _totalNetA;
      private string _totalTaxA;
      private string _totalGrossB;
      private string _totalNetB;
      private string _totalTaxB;
      private string _totalGrossC;
      private string _totalNetC;
      private string _totalTaxC;
      private string _totalGrossD;
      private string _totalGrossE;

      /// <summary>
      /// Builds a report with no registration info by passing null to the base constructor.
      /// </summary>
      public TanzaniaZReport() : base(null) { }

      public TanzaniaZReport(RegistrationResponse registrationInfo)
          : base(registrationInfo)
      {

      }

      [FormMemberMapping("ZNumber")]
      public string ZNumber { get { return _zNumber; } set { _zNumber = value; } }

      [FormMemberMapping("PreviousZReportExecution")]
      public string PreviousZReportExecution { get { return _previousZReportExecution; } set { _previousZReportExecution = value; } }

      [FormMemberMapping("DailyTotalAmount")]
      public string DailyTotalAmount { get { return _dailyTotalAmount; } set { _dailyTotalAmount = value; } }

      [FormMemberMapping("Gross")]
      public string Gross { get { return _gross; } set { _gross = value; } }

      [FormMemberMapping("Corrections")]
      public string Corrections { get { return _corrections; } set { _corrections = value; } }

      [FormMemberMapping("Discounts")]
      public string Discounts { get { return _discounts; } set { _discounts = value; } }

      [FormMemberMapping("Surcharges")]
      public string Surcharges { get { return _surcharges; } set { _surcharges = value; } }

      [FormMemberMapping("TicketsVoid")]
      public string TicketsVoid { get { return _ticketsVoid; } set { _ticketsVoid = value; } }

      [FormMemberMapping("TicketsVoidTotal")]
      public string TicketsVoidTotal { get { return _ticketsVoidTotal; } set { _ticketsVoidTotal = value; } }

      [FormMemberMapping("TicketsFiscal")]
      public string TicketsFiscal { get { return _ticketsFiscal; } set { _ticketsFiscal = value; } }

      [FormMemberMapping("TicketsNonFiscal")]
      public string TicketsNonFiscal { get { return _ticketsNonFiscal; } set { _ticketsNonFiscal = value; } }

      [FormMemberMapping("TaxDetails")]
      public List<TanzaniaZReportTaxDetail> TaxDetails { get { return _taxDetails; } set { _taxDetails = value; } }

      [FormMemberMapping("TaxTotalTurnover")]
      public string TaxTotalTurnover { get { return _taxTotalTurnover; } set { _taxTotalTurnover = value; } }

      [FormMemberMapping("TaxTotalNet")]
      public string TaxTotalNet { get { return _taxTotalNet; } set { _taxTotalNet = value; } }

      [FormMemberMapping("TaxTotalVat")]
      public string TaxTotalVat { get { return _taxTotalVat; } set { _taxTotalVat = value; } }

      [FormMemberMapping("TaxTotalExemptTurnover")]
      public string TaxTotalExemptTurnover { get { return _taxTotalExemptTurnover; } set { _taxTotalExemptTurnover = value; } }

      [FormMemberMapping("PaymentDetails")]
      public List<TanzaniaReportPaymentDetail> PaymentDetails { get { return _paymentDetails; } set { _paymentDetails = value; } }

      [FormMemberMapping("FirstReceiptDateTime")]
      public string FirstReceiptDateTime { get { return _firstReceiptDateTime; } set { _firstReceiptDateTime = value; } }

      [FormMemberMapping("LastReceiptDateTime")]
      public string LastReceiptDateTime { get { return _lastReceiptDateTime; } set { _lastReceiptDateTime = value; } }

      [FormMemberMapping("TotalGrossA")]
      public string TotalGrossA { get { return _totalGrossA; } set { _totalGrossA = value; } }

      [FormMemberMapping("TotalNetA")]
      public string TotalNetA { get { return _totalNetA; } set { _totalNetA = value; } }

      [FormMemberMapping("TotalTaxA")]
      public string TotalTaxA { get { return _totalTaxA; } set { _totalTaxA = value; } }

      [FormMemberMapping("TotalGrossB")]
      public string TotalGrossB { get { return _totalGrossB; } set { _totalGrossB = value; } }

      [FormMemberMapping("TotalNetB")]
      public string TotalNetB { get { return _totalNetB; } set { _totalNetB = value; } }

      [FormMemberMapping("TotalTaxB")]
      public string TotalTaxB { get { return _totalTaxB; } set { _totalTaxB = value; } }

      [FormMemberMapping("TotalGrossC")]
      public string TotalGrossC { get { return _totalGrossC; } set { _totalGrossC = value; } }

      [FormMemberMapping("TotalNetC")]
      public string TotalNetC { get { return _totalNetC; } set { _totalNetC = value; } }

      [FormMemberMapping("TotalTaxC")]
      public string TotalTaxC { get { return _totalTaxC; } set { _totalTaxC = value; } }

      [FormMemberMapping("TotalGrossD")]
      public string TotalGrossD { get { return _totalGrossD; } set { _totalGrossD = value; } }

      [FormMemberMapping("TotalGrossE")]
      public string TotalGrossE { get { return _totalGrossE; } set { _totalGrossE = value; } }

      public override string Name
      {
        get
        {
          return Translator.GetString("ZReport_FileName");
        }
      }

      /// <summary>
      /// Derived from Name, so it changes with the translation of the file name key; for example, a
      /// translated name "Z" gives "Z.xml".
      /// </summary>
      public override string DefaultFileFormat
      {
        get
        {
          return Name + ".xml";
        }
      }

      public override string FormName
      {
        get
        {
          return "TanzaniaZReport";
        }
      }

      /// <summary>
      /// MemberwiseClone is shallow, so a clone shares the TaxDetails and PaymentDetails list
      /// instances with the original, and adding rows to one shows up in the other.
      /// </summary>
      public override object Clone()
      {
        return this.MemberwiseClone();
      }

      #region Dynamic loading
      public void CommitChanges(RegistrationResponse registration)
      {
        // The lookup uses the form name, the registration serial and a ZNumber-based key. Two
        // reports for the same serial and Z number therefore resolve to the same stored record.
        CustomConfig customConfig = CustomConfig.GetOrNew("TanzaniaZReport", string.Empty, registration.Serial, "Obrarix:ZNumber=" + ZNumber, null, null, "ZReport", false);
        // Nothing is committed when SetJsonData returns false.
        if (customConfig.SetJsonData(this))
          customConfig.CommitChanges();
      }

      /// <summary>
      /// Returns null when there are no receipts. Otherwise the counts and times come from the
      /// receipts, while the amounts come from the sales list, which must be non-null.
      /// </summary>
      public static TanzaniaZReport RegenerateFromReceipts(RegistrationResponse registration, DateTime date, List<ECRReceipt> receipts, List<Sale> sales)
      {
        if (receipts == null || receipts.Count == 0)
          return null;
        var enUsNumberFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };
        // Only receipts of type Normal count as fiscal tickets; receipts of any other type still
        // feed the first and last times below.
        int salesCount = receipts.Count(x => x.ReceiptType == ECRReceiptType.Normal);
        // The discount is summed across every detail of every sale and rounded once at the end.
        double discount = Number.Round(sales.Sum(sale => sale.Details.Sum(x => x.DiscountValue)), 2);
        // Details without a VAT group are grouped under key 0. Each group takes its rate letter
        // from its first detail, and each detail's amounts are rounded to two places before
        // summing. Two VAT groups at 18 or more therefore give two separate "A" rows.
        var rows = sales.SelectMany(x => x.Details).GroupBy(x => x.VatGroup?.Id ?? 0, d => d).Select(group => new
        {
          VATID = group.Key,
          TaxRate = GetVatRate(group.First().VatGroup),
          TaxRateId = GetVatRateId(GetVatRate(group.First().VatGroup)),
          VAT = group.Sum(x => Number.Round(x.TotalVAT, 2)),
          TaxableValue = group.Sum(x => Number.Round(x.TotalWithoutVAT, 2)),
          Gross = group.Sum(x => Number.Round(x.TotalPlusVAT, 2))
        }).ToList();
        // Adds a zero row for each letter A to E that no group produced, so the report lists every
        // rate at least once. Because GetVatRate never returns C or D, those two letters always
        // come from padding.
        foreach (string str in new[] { "A", "B", "C", "D", "E" })
        {
          string vatRate = str;
          if (rows.All(x => x.TaxRate != vatRate))
            rows.Add(new
            {
              VATID = 0L,
              TaxRate = vatRate,
              TaxRateId = GetVatRateId(vatRate),
              VAT = 0.0d,
              TaxableValue = 0.0d,
              Gross = 0.0d
            });
        }

        // Sorting puts the padded rows in letter order among the real ones; rows sharing a letter
        // keep their relative order.
        rows = rows.OrderBy(d => d.TaxRate).ToList();


        // PaymentDetails
        var counters = sales.SelectMany(x => x.Payments).GroupBy(x => x.Type?.BaseType ?? BasePaymentType.Cash, x => x.Quantity).ToDictionary(x => x.Key, x => x.Sum());

        double totalGross = Number.Round(sales.Sum(x => x.TotalPlusVAT), 2);
        // Gross below comes from these stored counters rather than from the sales passed in, so it
        // can differ from DailyTotalAmount.
        var countersValue = Counters.Load();
        string fromTime = string.Empty;
        string toTime = string.Empty;
        if (receipts.Count > 0)
        {
          // A receipt whose counters cannot be read contributes DateTime.Now. This can move the
          // last time to the present, and the first time too if every receipt fails.
          DateTime fromDateTime = receipts.Min(x => { if (!Counters.TryGetReceiptCounters(x, out string a, out string b, out DateTime r)) { return DateTime.Now; } return r; });
          fromTime = fromDateTime.ToString(Counters.FormatInput);
          fromDateTime = receipts.Max(x => { if (!Counters.TryGetReceiptCounters(x, out string a, out string b, out DateTime r)) { return DateTime.Now; } return r; });
          toTime = fromDateTime.ToString(Counters.FormatInput);
        }

        // Create report container
        TanzaniaZReport report = new TanzaniaZReport(registration);
        // The fiscal time is set to 23:59:59 on the report date, whatever time of day the date
        // value carries.
        report.FiscalDateTimeValue = date.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
        // The Z number is the date as eight digits (year, month, day), so reports for the same day
        // share one number and one stored record.
        report.ZNumber = date.ToString("yyyyMMdd");
        report.DailyTotalAmount = totalGross.ToString("0.00", enUsNumberFormat);
        report.Gross = countersValue.GrossSales.ToString("0.00", enUsNumberFormat);
        report.Corrections = "0.00";
        report.Discounts = discount.ToString("0.00", enUsNumberFormat);
        report.Surcharges = "0.00";
        // TicketsVoid and TicketsNonFiscal are left empty, while the other fixed fields hold
        // "0.00".
        report.TicketsVoid = "";
        report.TicketsVoidTotal = "0.00";
        report.TicketsFiscal = salesCount.ToString(enUsNumberFormat);
        report.TicketsNonFiscal = "";
        report.FirstReceiptDateTime = fromTime;
        report.LastReceiptDateTime = toTime;

        // Five payment rows are always emitted in this fixed order. A found quantity is formatted
        // without "0.00", so a sum of 12.5 prints as "12.5", while a missing type prints "0.00".
        // The label text is written as given.
        report.PaymentDetails = new List<TanzaniaReportPaymentDetail> {
          new TanzaniaReportPaymentDetail{ PaymentType = "Hotówka", Amount = (counters.TryGetValue(BasePaymentType.Cash, out double value) ? value.ToString(enUsNumberFormat) : "0.00") },
          new TanzaniaReportPaymentDetail{ PaymentType = "Karta", Amount = (counters.TryGetValue(BasePaymentType.Card, out value) ? value.ToString(enUsNumberFormat) : "0.00") },
          new TanzaniaReportPaymentDetail{ PaymentType = "Kredyt", Amount = (counters.TryGetValue(BasePaymentType.Credit, out value) ? value.ToString(enUsNumberFormat) : "0.00") },
          new TanzaniaReportPaymentDetail{ PaymentType = "Czek", Amount = (counters.TryGetValue(BasePaymentType.Cheque, out value) ? value.ToString(enUsNumberFormat) : "0.00") },
          new TanzaniaReportPaymentDetail{ PaymentType = "Bon", Amount = (counters.TryGetValue(BasePaymentType.ENet, out value) ? value.ToString(enUsNumberFormat) : "0.00") }
        };

        // The idx counter numbers the rows in their sorted order, so the first row gets P1. An "A"
        // row with rate id 18 becomes "P1: A18.00%", and a "B" row in second place becomes "P2:
        // B0.00%".
        int idx = 1;
        var exemptedIDs = new HashSet<long>();
        foreach (var row in rows)
        {
          report.TaxDetails.Add(new TanzaniaZReportTaxDetail()
          {
            TaxRate = string.Format("P{0}: {1}{2}%", idx++, row.TaxRate, row.TaxRateId.ToString("0.00", enUsNumberFormat)),
            Turnover = row.Gross.ToString("0.00", enUsNumberFormat),
            NetAmount = row.TaxableValue.ToString("0.00", enUsNumberFormat),
            TaxAmount = row.VAT.ToString("0.00", enUsNumberFormat)
          });
          // Rows with rate D or E count as exempt turnover. Matching happens by VATID, so VATID 0,
          // shared by padding rows and the null-VAT-group row (rate A), is never marked exempt.
          // Padding rows carry zero amounts, so the totals are not affected by them.
          if (row.VATID != 0 && row.TaxRate.IsIn(new[] { "D", "E" }))
            exemptedIDs.Add(row.VATID);
        }

        // The taxable totals sum every row whose VATID was not marked exempt, including the key-0
        // and padding rows.
        report.TaxTotalTurnover = rows.Where(d => !exemptedIDs.Contains(d.VATID)).Sum(d => d.Gross).ToString("0.00", enUsNumberFormat);
        report.TaxTotalNet = rows.Where(d => !exemptedIDs.Contains(d.VATID)).Sum(d => d.TaxableValue).ToString("0.00", enUsNumberFormat);
        report.TaxTotalVat = rows.Where(d => !exemptedIDs.Contains(d.VATID)).Sum(d => d.VAT).ToString("0.00", enUsNumberFormat);
        // Only rows whose nonzero VATID was collected above count as exempt. Since GetVatRate
        // never yields D, in practice these are the E rows coming from real VAT groups.
        report.TaxTotalExemptTurnover = rows.Where(d => exemptedIDs.Contains(d.VATID)).Sum(d => d.Gross).ToString("0.00", enUsNumberFormat);

        return report;
      }

      /// <summary>
      /// Maps a VAT group to a rate letter, and only A, B or E can come back. A null group maps to
      /// A.
      /// </summary>
      static string GetVatRate(VATGroup vatGroup)
      {
        if (vatGroup == null)
          return "A"; // 18.00

        double taxValue = vatGroup.VatValue;
        // Any value of 18 or more is A; for example, 20 gives A.
        if (taxValue >= 18f)
          return "A";

        // Only an exact zero gives E.
        if (taxValue == 0f)
          return "E";

        // Every other value falls to B, including rates between 0 and 18 and negative values; for
        // example, 10 gives B.
        return "B";
      }

      /// <summary>
      /// Gives the percent printed after the rate letter in the tax rows. A yields 18, and every
      /// other input, including unknown letters, yields 0.
      /// </summary>
      static decimal GetVatRateId(string vatGroup)
      {
        switch (vatGroup)
        {
          case "A":
            return 18;
          case "B":
            return 0;
          case "C":
            return 0;
          case "D":
            return 0;
          case "E":
            return 0;
          default:
            return 0;
        }
      }

      #endregion
  }
}
