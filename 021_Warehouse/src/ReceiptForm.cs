/*
 * Builds cash-receipt form data from the default receipt, adding registration and header fields
 * and printing VAT and payment lines with local labels. Registration and header data come from
 * static properties that are copied into each form when it is constructed. They must therefore be
 * set before a form is created, and later changes do not reach forms that already exist.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Tanzania;

internal sealed class ReceiptForm : DefaultCashReceipt
{
    public ReceiptForm()
    {
        // Header lines are copied only when registration data is also present; otherwise all these
        // fields stay null.
        if (RegistrationInfo != null)
        {
            City = RegistrationInfo.City;
            Telephone = RegistrationInfo.Mobile;
            TIN = RegistrationInfo.TIN;
            VRN = RegistrationInfo.VRN;
            SerialNumber = RegistrationInfo.Serial;
            UIN = RegistrationInfo.UIN;
            TaxOffice = RegistrationInfo.TaxOffice;
            if (HeaderLinesInfo != null)
            {
                HeaderLine1 = HeaderLinesInfo.Line1;
                HeaderLine2 = HeaderLinesInfo.Line2;
                HeaderLine3 = HeaderLinesInfo.Line3;
            }
        }
    }

    public static RegistrationResponse RegistrationInfo { get; set; }

    public static HeaderLines HeaderLinesInfo { get; set; }

    public override string TimeValue
    {
        get
        {
            // Formats the fiscal time as day/month/year with a 24-hour clock and seconds.
            return FiscalDateTimeValue.ToString("dd/MM/yyyy HH:mm:ss");
        }
    }

    [FormMemberMapping("HeaderLine1")]
    public string HeaderLine1 { get; set; }

    [FormMemberMapping("HeaderLine2")]
    public string HeaderLine2 { get; set; }

    [FormMemberMapping("HeaderLine3")]
    public string HeaderLine3 { get; set; }

    [FormMemberMapping("City")]
    public string City { get; set; }

    [FormMemberMapping("Telephone")]
    public string Telephone { get; set; }

    [FormMemberMapping("TIN")]
    public string TIN { get; set; }

    [FormMemberMapping("VRN")]
    public string VRN { get; set; }

    [FormMemberMapping("SerialNumber")]
    public string SerialNumber { get; set; }

    [FormMemberMapping("UIN")]
    public string UIN { get; set; }

    [FormMemberMapping("TaxOffice")]
    public string TaxOffice { get; set; }

    [FormMemberMapping("VatBreakdownValues")]
    public override List<KeyValuePair<string, string>> VatBreakdownValues
    {
        get
        {
            // An empty or whitespace tax code is treated as A. The rate comes from the
            // registration tax-code table. It falls back to the group's own VAT value when there
            // is no registration, no table or no entry for that code; for example, code B missing
            // from the table uses the group's rate.
            return vatBreakdown.Select(x =>
            {
                var code = string.IsNullOrWhiteSpace(x.Key.Code) ? "A" : x.Key.Code;
                double vatValue = 0;
                if (RegistrationInfo == null || !(RegistrationInfo.GetTaxCodes()?.TryGetValue(code, out vatValue) ?? false))
                    vatValue = x.Key.VatValue;
                return new KeyValuePair<string, string>($"Stawka VAT {code}({Percent.ToString(vatValue)}", Currency.ToString(x.Value));
            }).ToList();
        }
    }

    [FormMemberMapping("PaymentValues")]
    public override List<KeyValuePair<string, string>> PaymentValues
    {
        get
        {
            // Each payment is labelled by its base type, and any type not listed is shown under
            // the catch-all label.
            var paymentValues = payments.Select(x =>
            {
                switch (x.Key.BaseType)
                {
                    case BasePaymentType.Cash:
                        return new KeyValuePair<string, string>("Gotówka", Currency.ToString(x.Value));
                    case BasePaymentType.Currency:
                        return new KeyValuePair<string, string>("Czek", Currency.ToString(x.Value));
                    case BasePaymentType.Voucher:
                        return new KeyValuePair<string, string>("Na zobowiązanie", Currency.ToString(x.Value));
                    case BasePaymentType.Credit:
                        return new KeyValuePair<string, string>("Karta", Currency.ToString(x.Value));
                    default:
                        return new KeyValuePair<string, string>("Inne", Currency.ToString(x.Value));
                }
            }).ToList();

            // A positive change is shown under Change. A negative one is shown under Suppl as a
            // positive amount, so -2.50 appears as 2.50.
            if (!Number.IsZero(Change))
            {
                paymentValues.Add(Change > 0 ? new KeyValuePair<string, string>(Translator.GetString("Change"), Currency.ToString(Change)) : new KeyValuePair<string, string>(Translator.GetString("Suppl"), Currency.ToString(-Change)));
            }

            return paymentValues;
        }
    }
}
