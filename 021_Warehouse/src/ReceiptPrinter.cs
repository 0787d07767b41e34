/*
 * Prints fiscal receipts and reports for one printer family by overriding ReceiptFormatter hooks
 * and sending commands through Driver. Sales that carry a Signature get a custom header and a
 * verification footer; other operations fall back to the base formatter. PrintAlignedText does not
 * print right away: it queues lines in _customReceiptLines, and PrintFooter prints and clears
 * them, so the queueing calls must come before the footer. CanPrintDocument sends the Tanzania Z
 * report, daily report and receipt documents to private printers that each run from logo or title
 * to paper cut; any other document goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Hardware.Obrarix;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;

/// <summary>
/// Formatter specialised for one connector type T; the constructor hands the printer to the base,
/// which supplies Driver, ReceiptForm and the other members used here.
/// </summary>
internal sealed class ReceiptPrinter<T> : ReceiptFormatter<T> where T : DeviceConnector, new()
{
    /// <summary>
    /// Queue of text and alignment pairs filled by PrintAlignedText and drained by PrintFooter; it
    /// stays null until the first queued line.
    /// </summary>
    private List<KeyValuePair<string, DriverBase.TextAlign>> _customReceiptLines;

    public ReceiptPrinter(FiscalPrinterBase4<T> printer) : base(printer) { }

    /// <summary>
    /// Prints up to three optional configured header lines. It is shared by the sale header, the Z
    /// report and the proforma receipt, each of which places it between the address and the
    /// telephone.
    /// </summary>
    private void PrintHeaderLines()
    {
        HeaderLines hd = ReceiptForm.HeaderLinesInfo;
        // With no HeaderLinesInfo configured nothing is printed, and the callers go on with the
        // next header field.
        if (hd == null)
            return;

        // Empty or null lines are skipped, so blank entries leave no empty rows on paper.
        if (!string.IsNullOrEmpty(hd.Line1))
            Driver.PrintFreeText(hd.Line1);
        if (!string.IsNullOrEmpty(hd.Line2))
            Driver.PrintFreeText(hd.Line2);
        if (!string.IsNullOrEmpty(hd.Line3))
            Driver.PrintFreeText(hd.Line3);
    }

    /// <summary>
    /// Builds the header only for a Sale whose Signature is set; every other case, including an
    /// unsigned sale, goes to the base header.
    /// </summary>
    public override void PrintHeader(string invoiceType, Operation op)
    {
        if (op is Sale operation && operation.Signature != null)
        {
            // Starts centred at normal size; the owner's own double-size setting is put back at
            // the end of this branch.
            Driver.SetAlignment(DriverBase.TextAlign.Center);
            Driver.SetDoubleSize(false, false);

            SaleSignature signatureInfo = operation.Signature;
            // The TIN, VRN, serial, UIN, tax office, city and telephone lines below are read from
            // this freshly built ReceiptForm, not from the signature.
            ReceiptForm domain = new ReceiptForm();

            Driver.PrintFreeText(StringDecoder.GetString(442641299));

            Driver.PrintBitmap(
                LogoProvider.GetData(),
                LogoProvider.GetWidth(),
                LogoProvider.GetHeight(),
                70);

            Driver.PaperFeed();

            // The owner's HeaderText, when present, can replace the company name, address line and
            // telephone with markup segments.
            string headerTextInfo = Driver.Owner.HeaderText;

            if (!string.IsNullOrEmpty(headerTextInfo))
            {
                // Split on two separators with empty entries dropped. For example, a text that
                // yields two segments prints those two as markup in place of name and address,
                // then the header lines, and the telephone still comes from the form.
                string[] segments = headerTextInfo.Split(new string[] { StringDecoder.GetString(442647451), StringDecoder.GetString(442660708) },
                                            StringSplitOptions.RemoveEmptyEntries);

                if (segments.Length > 0)
                    Driver.PrintMarkupText(segments[0]);
                else Driver.PrintFreeText(signatureInfo.CompanyName);

                if (segments.Length > 1)
                    Driver.PrintMarkupText(segments[1]);
                else Driver.PrintFreeText(signatureInfo.CompanyAddress + StringDecoder.GetString(442641336) + domain.City);

                // The configured header lines always sit between the address line and the
                // telephone, whether or not HeaderText is used.
                PrintHeaderLines();

                if (segments.Length > 2)
                    Driver.PrintMarkupText(segments[2]);
                else Driver.PrintFreeText(domain.Telephone);
            }
            else
            {
                Driver.PrintFreeText(signatureInfo.CompanyName);
                Driver.PrintFreeText(signatureInfo.CompanyAddress + StringDecoder.GetString(442641336) + domain.City);
                PrintHeaderLines();
                Driver.PrintFreeText(domain.Telephone);
            }

            Driver.PrintFreeText(domain.TIN);
            Driver.PrintFreeText(domain.VRN);
            Driver.PrintFreeText(StringDecoder.GetString(442641313) + domain.SerialNumber);
            Driver.PrintFreeText(StringDecoder.GetString(442643551) + domain.UIN);
            Driver.PrintFreeText(StringDecoder.GetString(442643523) + domain.TaxOffice);

            // The same decoded text is printed through the non-fiscal call here and between the
            // other header and report blocks.
            Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

            Driver.PaperFeed();
            // Customer details are printed left-aligned after the centred company block.
            Driver.SetAlignment(DriverBase.TextAlign.Left);
            Driver.PrintFreeText(StringDecoder.GetString(442643582) + signatureInfo.CustomerName);
            Driver.PrintFreeText(StringDecoder.GetString(442643476) + signatureInfo.CustomerIdType);
            Driver.PrintFreeText(StringDecoder.GetString(442643469) + signatureInfo.CustomerId);
            Driver.PrintFreeText(StringDecoder.GetString(442643513) + signatureInfo.CustomerTelephone);
            Driver.PrintFreeText(StringDecoder.GetString(442643665) + signatureInfo.CustomerTaxNumber);

            Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

            // Receipt id, then daily receipt id and Z report id, are filled into the format
            // strings held by StringDecoder.
            Driver.PrintFreeText(string.Format(StringDecoder.GetString(442643662), signatureInfo.ReceiptId));
            Driver.PrintFreeText(string.Format(StringDecoder.GetString(442643680),
                                                signatureInfo.DailyReceiptId, signatureInfo.ZReportId));

            string dateValue = StringDecoder.GetString(442643603) + BusinessDomain.GetFormattedDate(signatureInfo.FiscalDateTime);
            string timeValue = StringDecoder.GetString(442643592) + signatureInfo.FiscalDateTime.ToString(StringDecoder.GetString(442653152));
            // Date and time share one line only when they fit with at least one space between
            // them. With a width of 32, a 15-char date and a 10-char time: 15+10+1=26<32, so the
            // date is padded to 22 and the time ends at column 32. Otherwise each gets its own
            // line.
            if (dateValue.Length + timeValue.Length + 1 < Driver.NonFiscalTextCharsPerLine)
                Driver.PrintFreeText(dateValue.PadRight(Driver.NonFiscalTextCharsPerLine - timeValue.Length) + timeValue);
            else
            {
                Driver.PrintFreeText(dateValue);
                Driver.PrintFreeText(timeValue);
            }

            // Puts back the owner's double width and height, the first argument being width and
            // the second height, after the normal-size header.
            Driver.SetDoubleSize(Driver.Owner.DoubleTextWidth, Driver.Owner.DoubleTextHeight);
        }
        else
        {
            base.PrintHeader(invoiceType, op);
        }
    }

    /// <summary>
    /// Queues the text instead of printing it; PrintFooter later prints it, aligned to the fiscal
    /// line width.
    /// </summary>
    public override void PrintAlignedText(string text, DriverBase.TextAlign align)
    {
        // Created lazily, so with nothing queued PrintFooter sees null and skips the custom block.
        if (_customReceiptLines == null)
            _customReceiptLines = new List<KeyValuePair<string, DriverBase.TextAlign>>();
        _customReceiptLines.Add(new KeyValuePair<string, DriverBase.TextAlign>(text, align));
    }

    /// <summary>
    /// Builds one line that holds the maximum code, amount and tax text together with the tax code
    /// and ratio, shortening the left part until it fits FiscalTextCharsPerLine.
    /// </summary>
    public override string BuildLine(string amountText, string maxCodeText, string taxText, string taxCode, string taxRatio)
    {
        // A blank ratio is replaced by a default string from StringDecoder, the same default
        // BuildVatLines uses for a blank code.
        if (string.IsNullOrWhiteSpace(taxRatio))
            taxRatio = StringDecoder.GetString(442652422);

        taxCode = taxCode + StringDecoder.GetString(442648947) + taxRatio;

        string taxcode_maximum = maxCodeText + StringDecoder.GetString(442648947) + amountText + StringDecoder.GetString(442660373) + taxText;
        // Fallback order: the full text; without the amount; without the tax text but with the
        // amount; and finally an empty left part. Each candidate is tested as left length + code
        // length + 1 against the width.
        if (taxcode_maximum.Length + taxCode.Length + 1 > Driver.FiscalTextCharsPerLine)
        {
            taxcode_maximum = maxCodeText + StringDecoder.GetString(442660373) + taxText;
            if (taxcode_maximum.Length + taxCode.Length + 1 > Driver.FiscalTextCharsPerLine)
            {
                taxcode_maximum = maxCodeText + StringDecoder.GetString(442648947) + amountText;
                if (taxcode_maximum.Length + taxCode.Length + 1 > Driver.FiscalTextCharsPerLine)
                    taxcode_maximum = string.Empty;
            }
        }

        // Strict less-than: a line that exactly fills the width goes to the else branch and is
        // joined with the separator, with no padding.
        if (taxcode_maximum.Length + taxCode.Length + 1 < Driver.FiscalTextCharsPerLine)
        {
            // Offset = half the space left after the left part, minus the code length, at least 1.
            // Width 32, left 10, code 4: (22/2)-4=7. Since 7<=10, PadRight does nothing and the
            // separator is put in. With left 4: (28/2)-4=10>4, so the left part is padded to 10
            // and no separator is added.
            int fiscalpaddingOffset = Math.Max((Driver.FiscalTextCharsPerLine - taxcode_maximum.Length) / 2 - taxCode.Length, 1);

            string maximumChargeNoOverwrite = string.Empty;
            if (fiscalpaddingOffset <= taxcode_maximum.Length)
            {
                maximumChargeNoOverwrite = StringDecoder.GetString(442660415);
            }

            // PadRight never shortens, so a left part longer than the offset is kept whole and the
            // code follows the separator.
            taxcode_maximum = taxcode_maximum.PadRight(fiscalpaddingOffset) + maximumChargeNoOverwrite + taxCode;
        }
        else taxcode_maximum = taxcode_maximum + StringDecoder.GetString(442660415) + taxCode;

        return taxcode_maximum;
    }

    /// <summary>
    /// Only the amount argument is used. It is rounded at Intermediate precision and then made
    /// absolute, so a discount of -5.678 prints as its positive rounded value.
    /// </summary>
    public override string FormatDiscountLine(double amountInfo, double amount)
    {
        string amountString =
                    Currency.ToString(Math.Abs(Currency.Round(amount, PriceType.Intermediate)),
                                      PriceType.Intermediate);
        // The amount is right-aligned in width-9 characters after the prefix; with a width of 32
        // it is padded to 23.
        return StringDecoder.GetString(442643645) + (amountString).PadLeft(Driver.FiscalTextCharsPerLine - 8 - 1);
    }

    /// <summary>
    /// Prints the amount before tax, an optional difference line, the VAT summary, the total tax
    /// and the cash amount, in that order.
    /// </summary>
    public override void PrintTotals(double cashAmount, double amountInfo, Dictionary<long, double> taxValues)
    {
        // The tax total is the sum of all dictionary values; an empty dictionary gives 0, and then
        // the amount before tax equals cashAmount. For example, cash 118 with one tax of 18 prints
        // 100.
        double taxTotal = taxValues.Sum(pair => pair.Value);
        double aftertaxAmount = cashAmount - taxTotal;

        Driver.PrintPaddedLine(StringDecoder.GetString(442643629),
                                 Currency.ToString(aftertaxAmount, PriceType.Intermediate), '.');

        // The difference line appears only when amountInfo and cashAmount differ by
        // Number.IsEqualTo's test; it prints amountInfo minus cashAmount.
        if (!Number.IsEqualTo(amountInfo, cashAmount))
        {
            Driver.PrintPaddedLine(StringDecoder.GetString(442643782),
                                     Currency.ToString(amountInfo - cashAmount, PriceType.Intermediate), '.');
        }
        PrintVatSummary(taxValues);

        Driver.PrintPaddedLine(StringDecoder.GetString(442643830),
                                 Currency.ToString(taxTotal, PriceType.Intermediate), '.');
        Driver.PrintPaddedLine(StringDecoder.GetString(442643815),
                                 Currency.ToString(cashAmount, PriceType.Intermediate), '.');
    }

    /// <summary>
    /// Turns each VAT group and amount into one dot-padded line, leaving out groups whose code has
    /// no percent in the registration info.
    /// </summary>
    protected override List<string> BuildVatLines(List<KeyValuePair<VATGroup, double>> taxInfo)
    {
        List<string> result = new List<string>();
        foreach (var pair in taxInfo)
        {
            // A blank group code falls back to the same default code BuildLine uses for a blank
            // ratio.
            String taxCode = (string.IsNullOrWhiteSpace(pair.Key.Code) ? StringDecoder.GetString(442652422) :(string)pair.Key.Code);

            double taxPercent = 0;
            // If RegistrationInfo is null, the ?. chain yields null, which is not true, so the
            // group is skipped just as when the code is unknown. No line is printed for such
            // groups.
            if (ReceiptForm.RegistrationInfo?.GetTaxCodes().TryGetValue(taxCode, out taxPercent) != true)
            {
                continue;
            }

            string taxCodeLine = StringDecoder.GetString(442638753) + taxCode + StringDecoder.GetString(442638932) + Percent.ToString(taxPercent);
            string taxCodeChargeInfo = Currency.ToString(pair.Value, PriceType.Intermediate);
            // Dots pad the label so the amount ends at NonFiscalTextCharsPerLine. Width 32 with a
            // 5-char amount pads the label to 27. A longer label is not cut, and the line runs
            // past the width.
            result.Add(taxCodeLine.PadRight(
                                Driver.NonFiscalTextCharsPerLine - taxCodeChargeInfo.Length, '.') + taxCodeChargeInfo);
        }
        return result;
    }

    /// <summary>
    /// A signed sale gets a verification code and QR block first, then any queued custom lines, and
    /// then the base footer.
    /// </summary>
    public override void PrintFooter(Operation operation)
    {
        if (operation is Sale op && op.Signature != null)
        {
            Driver.PaperFeed();
            Driver.SetAlignment(DriverBase.TextAlign.Center);
            Driver.PrintFreeText(StringDecoder.GetString(442639227));
            Driver.PrintFreeText(op.Signature.ReceiptVerificationCode);
            Driver.PrintQRCode(op.Signature.ReceiptVerificationQRCode);
            Driver.PaperFeed();
            Driver.PrintFreeText(StringDecoder.GetString(442643736));
        }

        // The null-conditional count check covers both a list that was never created and an empty
        // one.
        if (_customReceiptLines?.Count > 0)
        {
            foreach(KeyValuePair<string, DriverBase.TextAlign> pair in _customReceiptLines)
            {
                // Each queued line is aligned against the fiscal line width with the alignment it
                // was queued with.
                Driver.PrintFreeText(DriverBase.GetAlignedString(pair.Key, Driver.FiscalTextCharsPerLine, pair.Value));
            }
            // Clearing after printing keeps one receipt's custom lines from being printed again on
            // the next receipt.
            _customReceiptLines.Clear();
        }

        base.PrintFooter(operation);
    }

    /// <summary>
    /// Prints the three Tanzania document types directly and returns true; the checks run in order
    /// and the first matching type wins. Anything else goes to the base implementation.
    /// </summary>
    public override bool CanPrintDocument(DocumentBase doc, int feedLines)
    {
        TanzaniaZReport zReport = doc as TanzaniaZReport;
        if (zReport != null)
        {
            PrintTanzaniaZReport(zReport, feedLines);
            return true;
        }

        TanzaniaZReport2 dailyReport = doc as TanzaniaZReport2;
        if (dailyReport != null)
        {
            PrintTanzaniaDailyReport(dailyReport, feedLines);
            return true;
        }

        TanzaniaReceipt proformaReceipt = doc as TanzaniaReceipt;
        if (proformaReceipt != null)
        {
            PrintTanzaniaProformaReceipt(proformaReceipt, feedLines);
            return true;
        }
        return base.CanPrintDocument(doc, feedLines);
    }

    /// <summary>
    /// Prints a full Z report: logo and company block, date and time, Z number, daily counters,
    /// payments, per-rate tax details, tax totals, group totals and cert serial, then feeds and
    /// cuts.
    /// </summary>
    private void PrintTanzaniaZReport(TanzaniaZReport report, int feedLines)
    {
        // All labels are fetched once before printing starts; the group total labels below are
        // fetched inline.
        string numLabel = StringDecoder.GetString(442643909);
        string prevLabel = StringDecoder.GetString(442643958);
        string dailyTotalLabel = StringDecoder.GetString(442643936);
        string correctionsLabel = StringDecoder.GetString(442643866);
        string discountsLabel = StringDecoder.GetString(442643893);
        string surchargesLabel = StringDecoder.GetString(442643878);
        string ticketsVoidLabel = StringDecoder.GetString(442644048);
        string ticketsVoidTotalLabel = StringDecoder.GetString(442644037);
        string firstLabel = StringDecoder.GetString(442644080);
        string lastLabel = StringDecoder.GetString(442644077);
        string ticketsFiscalLabel = StringDecoder.GetString(442643993);
        string paymentsHeader = StringDecoder.GetString(442644016);
        string taxHeader = StringDecoder.GetString(442644014);
        string taxTurnoverLabel = StringDecoder.GetString(442644191);
        string taxNetLabel = StringDecoder.GetString(442644175);
        string taxVatLabel = StringDecoder.GetString(442644222);
        string taxTotalsHeader = StringDecoder.GetString(442644193);
        string otherTotalsHeader = StringDecoder.GetString(442644290);
        string certSerialLabel = StringDecoder.GetString(442642502);

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, false);
        // Same opening as the signed sale header: decoded text, then the logo bitmap and a feed,
        // but company fields come from the report itself.
        Driver.PrintFreeText(StringDecoder.GetString(442641299));
        Driver.PrintBitmap(LogoProvider.GetData(), LogoProvider.GetWidth(), LogoProvider.GetHeight(), 70);
        Driver.PaperFeed();
        Driver.PrintFreeText(report.Company);
        Driver.PrintFreeText(report.Address);
        Driver.PrintFreeText(report.City);
        PrintHeaderLines();
        Driver.PrintFreeText(report.Telephone);
        Driver.PrintFreeText(report.TIN);
        Driver.PrintFreeText(report.VRN);
        Driver.PrintFreeText(StringDecoder.GetString(442641313) + report.Serial);
        Driver.PrintFreeText(StringDecoder.GetString(442643551) + report.UIN);
        Driver.PrintFreeText(StringDecoder.GetString(442643523) + report.TaxOffice);
        Driver.PaperFeed();
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        string z = StringDecoder.GetString(442643771) + report.DateValue;
        string timeInfo = StringDecoder.GetString(442643592) + report.TimeValue;
        // Unlike the sale header, there is no width check here: date and time always go on one
        // line, with the time right-aligned when the date is short enough.
        Driver.PrintFreeText(z.PadRight(Driver.NonFiscalTextCharsPerLine - timeInfo.Length) + timeInfo);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        Driver.SetAlignment(DriverBase.TextAlign.Center);
        // Double height only, since the first argument is width; used for section titles and the Z
        // number block, each reset to normal size afterwards.
        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(StringDecoder.GetString(442643752));
        Driver.SetDoubleSize(false, false);
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        Driver.SetDoubleSize(false, true);
        Driver.PrintPaddedLine(numLabel, report.ZNumber, ' ');
        Driver.PrintPaddedLine(prevLabel, report.PreviousZReportExecution, ' ');
        Driver.SetDoubleSize(false, false);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.PrintPaddedLine(dailyTotalLabel, report.DailyTotalAmount, ' ');
        Driver.PrintPaddedLine(correctionsLabel, report.Corrections, ' ');
        Driver.PrintPaddedLine(discountsLabel, report.Discounts, ' ');
        Driver.PrintPaddedLine(surchargesLabel, report.Surcharges, ' ');
        Driver.PrintPaddedLine(ticketsVoidLabel, report.TicketsVoid, ' ');
        Driver.PrintPaddedLine(ticketsVoidTotalLabel, report.TicketsVoidTotal, ' ');
        Driver.PrintPaddedLine(firstLabel, report.FirstReceiptDateTime, ' ');
        Driver.PrintPaddedLine(lastLabel, report.LastReceiptDateTime, ' ');
        Driver.PrintPaddedLine(ticketsFiscalLabel, report.TicketsFiscal, ' ');
        Driver.SetDoubleSize(false, false);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(paymentsHeader);
        Driver.SetDoubleSize(false, false);
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        // One padded line per payment detail; a null payment type prints as an empty label rather
        // than failing.
        foreach (TanzaniaReportPaymentDetail info in report.PaymentDetails)
        {
            Driver.PrintPaddedLine(info.PaymentType ?? string.Empty,
                                     info.Amount, ' ');
        }
        Driver.SetDoubleSize(false, false);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(taxHeader);
        Driver.SetDoubleSize(false, false);
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        // Each tax detail prints its rate followed by turnover, net and tax lines, then a feed to
        // separate it from the next rate.
        foreach (TanzaniaZReportTaxDetail tax in report.TaxDetails)
        {
            Driver.PrintFreeText(tax.TaxRate);
            Driver.PrintPaddedLine(taxTurnoverLabel, tax.Turnover, ' ');
            Driver.PrintPaddedLine(taxNetLabel, tax.NetAmount, ' ');
            Driver.PrintPaddedLine(taxVatLabel, tax.TaxAmount, ' ');
            Driver.PaperFeed();
        }

        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(taxTotalsHeader);
        Driver.SetDoubleSize(false, false);
        Driver.PrintPaddedLine(StringDecoder.GetString(442644118), report.TaxTotalTurnover, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644110), report.TaxTotalNet, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644153), report.TaxTotalVat, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644308), report.TaxTotalExemptTurnover, ' ');
        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(otherTotalsHeader);
        Driver.SetDoubleSize(false, false);
        // Group totals are printed in a fixed order from the report's properties, gross, net and
        // tax for A to C, then gross only for D and E, then the overall gross.
        Driver.PrintPaddedLine(StringDecoder.GetString(442644350), report.TotalGrossA, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644331), report.TotalNetA, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644230), report.TotalTaxA, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644273), report.TotalGrossB, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644270), report.TotalNetB, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644441), report.TotalTaxB, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644468), report.TotalGrossC, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644449), report.TotalNetC, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644380), report.TotalTaxC, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644367), report.TotalGrossD, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644388), report.TotalGrossE, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442642513), report.Gross, ' ');
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        Driver.PrintPaddedLine(certSerialLabel, report.CertSerial, ' ');

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.PrintFreeText(StringDecoder.GetString(442643736));
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        // Puts back the owner's double-size settings so later documents are not left at normal
        // size.
        Driver.SetDoubleSize(Driver.Owner.DoubleTextWidth, Driver.Owner.DoubleTextHeight);
        // Extra feed lines are added only for a positive count; zero or negative skips straight to
        // the cut and closing commands.
        if (feedLines > 0) Driver.PaperFeed(feedLines);
        Driver.PaperCut();
        Driver.SendClosingCommands();
    }

    /// <summary>
    /// Prints the daily report. Compared with the Z report it has no logo or configured header
    /// lines, shows a From/To date range instead of the Z number, leaves out corrections,
    /// surcharges, voids and group totals, and starts and ends with the same decoded text.
    /// </summary>
    private void PrintTanzaniaDailyReport(TanzaniaZReport2 report, int feedLines)
    {
        string dailyDateFromLabel = StringDecoder.GetString(442642479);
        string dailyDateToLabel = StringDecoder.GetString(442642643);
        string dailyTotalLabel = StringDecoder.GetString(442643936);
        string discountsLabel = StringDecoder.GetString(442643893);
        string firstLabel = StringDecoder.GetString(442644080);
        string lastLabel = StringDecoder.GetString(442644077);
        string ticketsFiscalLabel = StringDecoder.GetString(442643993);
        string paymentsHeader = StringDecoder.GetString(442644016);
        string taxHeader = StringDecoder.GetString(442644014);
        string taxTurnoverLabel = StringDecoder.GetString(442644191);
        string taxNetLabel = StringDecoder.GetString(442644175);
        string taxVatLabel = StringDecoder.GetString(442644222);
        string taxTotalsHeader = StringDecoder.GetString(442644193);
        string certSerialLabel = StringDecoder.GetString(442642502);

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, false);
        Driver.PrintFreeText(StringDecoder.GetString(442642547));
        Driver.PaperFeed();
        Driver.PrintFreeText(report.Company);
        Driver.PrintFreeText(report.Address);
        Driver.PrintFreeText(report.City);
        Driver.PrintFreeText(report.Telephone);
        Driver.PrintFreeText(report.TIN);
        Driver.PrintFreeText(report.VRN);
        Driver.PrintFreeText(StringDecoder.GetString(442641313) + report.Serial);
        Driver.PrintFreeText(StringDecoder.GetString(442643551) + report.UIN);
        Driver.PrintFreeText(StringDecoder.GetString(442643523) + report.TaxOffice);
        Driver.PaperFeed();
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        // As in the Z report, date and time are put on one line with no width check.
        string x = StringDecoder.GetString(442643771) + report.DateValue;
        string timeInfo = StringDecoder.GetString(442643592) + report.TimeValue;
        Driver.PrintFreeText(x.PadRight(Driver.NonFiscalTextCharsPerLine - timeInfo.Length) + timeInfo);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, true);
        // The title is printed as two double-height lines.
        Driver.PrintFreeText(StringDecoder.GetString(442642459));
        Driver.PrintFreeText(StringDecoder.GetString(442642481));
        Driver.SetDoubleSize(false, false);
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        Driver.SetDoubleSize(false, true);
        Driver.PrintPaddedLine(dailyDateFromLabel, report.FromDate, ' ');
        Driver.PrintPaddedLine(dailyDateToLabel, report.ToDate, ' ');
        Driver.SetDoubleSize(false, false);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.PrintPaddedLine(dailyTotalLabel, report.DailyTotalAmount, ' ');
        Driver.PrintPaddedLine(discountsLabel, report.Discounts, ' ');
        Driver.PrintPaddedLine(firstLabel, report.FirstReceiptDateTime, ' ');
        Driver.PrintPaddedLine(lastLabel, report.LastReceiptDateTime, ' ');
        Driver.PrintPaddedLine(ticketsFiscalLabel, report.TicketsFiscal, ' ');
        Driver.SetDoubleSize(false, false);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(paymentsHeader);
        Driver.SetDoubleSize(false, false);
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        // Payment and tax sections follow the same layout as in the Z report, including the empty
        // label for a null payment type.
        foreach (TanzaniaReportPaymentDetail info in report.PaymentDetails)
        {
            Driver.PrintPaddedLine(info.PaymentType ?? string.Empty,
                                     info.Amount, ' ');
        }
        Driver.SetDoubleSize(false, false);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(taxHeader);
        Driver.SetDoubleSize(false, false);
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        foreach (TanzaniaZReportTaxDetail tax in report.TaxDetails)
        {
            Driver.PrintFreeText(tax.TaxRate);
            Driver.PrintPaddedLine(taxTurnoverLabel, tax.Turnover, ' ');
            Driver.PrintPaddedLine(taxNetLabel, tax.NetAmount, ' ');
            Driver.PrintPaddedLine(taxVatLabel, tax.TaxAmount, ' ');
            Driver.PaperFeed();
        }

        Driver.SetDoubleSize(false, true);
        Driver.PrintFreeText(taxTotalsHeader);
        Driver.SetDoubleSize(false, false);
        Driver.PrintPaddedLine(StringDecoder.GetString(442644118), report.TaxTotalTurnover, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644110), report.TaxTotalNet, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644153), report.TaxTotalVat, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442644308), report.TaxTotalExemptTurnover, ' ');
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        Driver.PrintPaddedLine(certSerialLabel, report.CertSerial, ' ');

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.PrintFreeText(StringDecoder.GetString(442642547));
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        // Same closing as the Z report: restore the owner's size, optional feed, cut and closing
        // commands.
        Driver.SetDoubleSize(Driver.Owner.DoubleTextWidth, Driver.Owner.DoubleTextHeight);
        if (feedLines > 0) Driver.PaperFeed(feedLines);
        Driver.PaperCut();
        Driver.SendClosingCommands();
    }

    /// <summary>
    /// Prints a receipt from a TanzaniaReceipt document. IsOriginal picks the title, the customer
    /// prefix and the source label, IsDuplicate adds one extra line, and IsSigned decides whether
    /// the verification block is printed.
    /// </summary>
    private void PrintTanzaniaProformaReceipt(TanzaniaReceipt receipt, int feedLines)
    {
        string totalLabel = StringDecoder.GetString(442660274);

        Driver.SetAlignment(DriverBase.TextAlign.Center);
        Driver.SetDoubleSize(false, false);
        Driver.PrintFreeText(StringDecoder.GetString(442641299));
        Driver.PrintBitmap(LogoProvider.GetData(), LogoProvider.GetWidth(), LogoProvider.GetHeight(), 70);
        Driver.PaperFeed();

        string receiptTitle = receipt.IsOriginal() ? StringDecoder.GetString(442639042) : StringDecoder.GetString(442638908);
        Driver.PrintFreeText(receiptTitle);
        Driver.PaperFeed();

        Driver.PrintFreeText(receipt.Company);
        Driver.PrintFreeText(receipt.Address);
        PrintHeaderLines();
        // The telephone line is left out entirely when empty, while TIN and VRN are always printed
        // even if blank.
        if (!string.IsNullOrEmpty(receipt.Telephone))
            Driver.PrintFreeText(StringDecoder.GetString(442642629) + receipt.Telephone);
        Driver.PrintFreeText(StringDecoder.GetString(442642633) + receipt.TIN);
        Driver.PrintFreeText(StringDecoder.GetString(442642685) + receipt.VRN);
        Driver.PrintFreeText(StringDecoder.GetString(442641313) + receipt.Serial);
        // Null UIN or license number print as empty values so the padded line still renders.
        Driver.PrintPaddedLine(StringDecoder.GetString(442642657), receipt.UIN ?? string.Empty, ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442642667), receipt.BureauLicenseNumber ?? string.Empty, ' ');
        if (receipt.IsDuplicate())
            Driver.PrintFreeText(StringDecoder.GetString(442638860));
        Driver.PrintFreeText(StringDecoder.GetString(442643523) + receipt.TaxOffice);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.PaperFeed();
        Driver.SetAlignment(DriverBase.TextAlign.Left);
        string customerPrefix = receipt.IsOriginal() ? StringDecoder.GetString(442638981) : StringDecoder.GetString(442638999);
        Driver.PrintFreeText(customerPrefix + StringDecoder.GetString(442642584) + receipt.CustomerName);
        Driver.PrintFreeText(customerPrefix + StringDecoder.GetString(442642574) + receipt.CustomerId);
        Driver.PrintFreeText(customerPrefix + StringDecoder.GetString(442642610) + receipt.CustomerIdType);
        Driver.PrintFreeText(StringDecoder.GetString(442642595) + receipt.CustomerCountry);
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.PaperFeed();
        Driver.PrintPaddedLine(StringDecoder.GetString(442642779), receipt.ReceiptNumber.ToString(), ' ');
        Driver.PrintPaddedLine(StringDecoder.GetString(442642800),
            string.Format(StringDecoder.GetString(442642810), receipt.DailyReceiptId, receipt.ZReportId), ' ');
        string dateValue = StringDecoder.GetString(442643603) + BusinessDomain.GetFormattedDate(receipt.FiscalDateTimeValue);
        string timeValue = StringDecoder.GetString(442643592) + receipt.FiscalDateTimeValue.ToString(StringDecoder.GetString(442653152));
        // Needs two spare characters here, against one in the sale header. Width 32, date 15, time
        // 10: 27<32, one line; date 20 and time 10: 32 is not <32, so two lines.
        if (dateValue.Length + timeValue.Length + 2 < Driver.NonFiscalTextCharsPerLine)
        {
            Driver.PrintFreeText(dateValue.PadRight(Driver.NonFiscalTextCharsPerLine - timeValue.Length) + timeValue);
        }
        else
        {
            Driver.PrintFreeText(dateValue);
            Driver.PrintFreeText(timeValue);
        }
        if (!string.IsNullOrEmpty(receipt.DocumentNumber))
        {
            Driver.PrintPaddedLine(StringDecoder.GetString(442642792), receipt.DocumentNumber, ' ');
        }
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.PaperFeed();
        Driver.PrintFreeText(StringDecoder.GetString(442642719));

        // Each row is formatted twice: currency, amount and exchange rate fill the label, and the
        // total and VAT code fill the value, then both are printed on one padded line.
        foreach (PaymentFormRow position in receipt.Items)
        {
            string label = string.Format(StringDecoder.GetString(442642728),
                                        position.Currency,
                                        position.Amount,
                                        position.ExchangeRate);
            string value = string.Format(StringDecoder.GetString(442642890),
                                        position.TotalTZS,
                                        position.VatCode);
            Driver.PrintPaddedLine(label, value, ' ');
        }

        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));
        // The receipt total is rounded and formatted at Intermediate precision and dot-padded like
        // the sale totals.
        Driver.PrintPaddedLine(totalLabel, Currency.ToString(receipt.Total, PriceType.Intermediate), '.');
        Driver.PrintTextNonFiscal(StringDecoder.GetString(442660549));

        Driver.PaperFeed();
        // Source and instrument lines appear only when set; the source label text depends on
        // whether the receipt is the original.
        if (!string.IsNullOrEmpty(receipt.Source))
            Driver.PrintPaddedLine(receipt.IsOriginal() ? StringDecoder.GetString(442642837) : StringDecoder.GetString(442642939), receipt.Source, ' ');
        if (!string.IsNullOrEmpty(receipt.Instrument))
            Driver.PrintPaddedLine(StringDecoder.GetString(442642822), receipt.Instrument, ' ');

        Driver.PaperFeed();
        Driver.SetAlignment(DriverBase.TextAlign.Center);
        // Only a signed receipt gets the verification code and QR code; the closing decoded text
        // is printed either way.
        if (receipt.IsSigned)
        {
            Driver.PrintFreeText(StringDecoder.GetString(442639227));
            Driver.PrintFreeText(receipt.ReceiptVerificationCode);
            Driver.PrintQRCode(receipt.ReceiptVerificationQRCode);
            Driver.PaperFeed();
        }
        Driver.PrintFreeText(StringDecoder.GetString(442643736));
        Driver.SetAlignment(DriverBase.TextAlign.Left);

        // Ends like the reports: restore the owner's double size, feed only for a positive count,
        // cut, then send closing commands.
        Driver.SetDoubleSize(Driver.Owner.DoubleTextWidth, Driver.Owner.DoubleTextHeight);
        if (feedLines > 0) Driver.PaperFeed(feedLines);
        Driver.PaperCut();
        Driver.SendClosingCommands();
    }
}
