/*
 * Builds an in-memory list of fixed-width text lines for an export: one header line with prefix
 * "1", then eleven lines per activity with prefixes "2" to "12", then a footer line "13". Pad and
 * PadLeft truncate or space-fill every field to a fixed width, and dates are written as
 * yyyy-MM-dd. Partner lines come from Partner.Cache, looked up by the activity's PartnerId. Most
 * other per-activity lines read activity fields through ActivityFieldReader, which turns a mapping
 * key into a label and the label into a field of the activity's type definition. The service
 * company's data is repeated once per activity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.CRM
{
    public static class FiskalSerFileWriter
    {
        /// <summary>
        /// Generates Fiskalizirane server file lines from activities and definition-based mapping.
        /// </summary>
        public static List<string> GenerateLines(
            CompanyRecord serviceCompany,
            List<CrmActivity> activities,
            FiskalSerExportMapping mapping,
            DateTime periodStart,
            DateTime periodEnd)
        {
            var lines = new List<string>();

            // The header count is activities.Count, not the number of lines. Three activities give
            // 1 + 33 + 1 = 35 lines, but the header says 00000003.
            lines.Add(BuildHeader(serviceCompany, periodStart, periodEnd, activities.Count));

            foreach (var activity in activities)
            {
                // The partner builders use null-conditional access, so a null partner only
                // produces blank columns.
                var partner = Partner.Cache.GetById(activity.PartnerId);
                // A new reader is made for each activity because it captures that activity's own
                // type definition.
                var map = new ActivityFieldReader(activity, mapping);

                // Each activity always contributes exactly eleven lines, in this fixed order of
                // prefixes 2 through 12.
                lines.Add(BuildTaxSubject(partner));
                lines.Add(BuildTaxSubjectLocation(partner));
                lines.Add(BuildInvoiceIssuer(map));
                lines.Add(BuildInvoiceRecipient(map));
                lines.Add(BuildInvoiceHeader(map));
                lines.Add(BuildInvoiceItem(map));
                lines.Add(BuildInvoiceTotals(map));
                lines.Add(BuildInvoiceVat(map));
                lines.Add(BuildServiceCompanyRecord(serviceCompany));
                lines.Add(BuildAddressRecord(map));
                lines.Add(BuildIdentifiableFields(map));
            }

            lines.Add(BuildFooter());

            return lines;
        }

        private static string BuildHeader(CompanyRecord company, DateTime periodStart, DateTime periodEnd, int recordCount)
        {
            // Widths add up to 1+10+9+50+80+15+30+10+10+8 = 223 characters. D8 zero-fills the
            // count to eight digits, and a count above 99,999,999 would make the line longer.
            return "1"
                + Pad("", 10)
                + PadLeft(company.Bulstat ?? "", 9)
                + Pad(company.Name ?? "", 50)
                + Pad(BuildCompanyCityAddress(company), 80)
                + Pad(company.Telephone ?? "", 15)
                + Pad(company.Email ?? "", 30)
                + FormatDate(periodStart)
                + FormatDate(periodEnd)
                + recordCount.ToString("D8");
        }

        private static string BuildTaxSubject(Partner partner)
        {
            // TaxNumber is used only when Bulstat is null; an empty Bulstat is kept and written as
            // nine spaces.
            return "2"
                + Pad("", 10)
                + Pad("", 10)
                + PadLeft(partner?.Bulstat ?? partner?.TaxNumber ?? "", 9);
        }

        private static string BuildTaxSubjectLocation(Partner partner)
        {
            // With no partner, this line is "3" followed by 175 spaces.
            return "3"
                + Pad(partner?.Name ?? "", 50)
                + Pad(partner?.City ?? "", 25)
                + Pad(partner?.Address ?? "", 50)
                + Pad(partner?.LiablePerson ?? "", 50);
        }

        private static string BuildInvoiceIssuer(ActivityFieldReader m)
        {
            return "4"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.SiteName), 50)
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.SiteCity), 25)
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.SiteAddress), 50)
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.SitePhone), 15);
        }

        private static string BuildInvoiceRecipient(ActivityFieldReader m)
        {
            return "5"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.District), 25);
        }

        private static string BuildInvoiceHeader(ActivityFieldReader m)
        {
            return "6"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.DeviceModel), 30)
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.DeviceSIM), 30);
        }

        private static string BuildInvoiceItem(ActivityFieldReader m)
        {
            // This single field fills 240 columns, so a short value is mostly trailing spaces.
            return "7"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.ExternalTerminal), 240);
        }

        private static string BuildInvoiceTotals(ActivityFieldReader m)
        {
            // The date column is always 10 characters wide, whether it holds a parsed date, blanks
            // or raw text.
            return "8"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.CertificateNumber), 6)
                + FormatDateValue(m.ResolveFieldValue(FiskalSerExportMapping.CertificateDate));
        }

        private static string BuildInvoiceVat(ActivityFieldReader m)
        {
            return "9"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.FDNumber), 8)
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.FMNumber), 8);
        }

        private static string BuildServiceCompanyRecord(CompanyRecord company)
        {
            // From record 10 onward the prefix is two characters, so every field after it starts
            // one column later than in the single-digit records.
            return "10"
                + Pad(company.Name ?? "", 50)
                + Pad(company.City ?? "", 25)
                + Pad(ExtractStreet(company.Address), 50)
                + Pad(company.Telephone ?? "", 15);
        }

        private static string BuildAddressRecord(ActivityFieldReader m)
        {
            return "11"
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.TechnicianName), 50);
        }

        private static string BuildIdentifiableFields(ActivityFieldReader m)
        {
            // The line is 2 + 3×10 + 1 = 33 characters, and only the first character of the
            // reregistration type is kept.
            return "12"
                + FormatDateValue(m.ResolveFieldValue(FiskalSerExportMapping.ContractStartDate))
                + FormatDateValue(m.ResolveFieldValue(FiskalSerExportMapping.ContractEndDate))
                + FormatDateValue(m.ResolveFieldValue(FiskalSerExportMapping.ReregistrationDate))
                + Pad(m.ResolveFieldValue(FiskalSerExportMapping.ReregistrationType), 1);
        }

        private static string BuildFooter()
        {
            // The footer carries only its prefix and no count or checksum.
            return "13";
        }

        // === Formatting Helpers ===

        private static string Pad(string value, int length)
        {
            // Null becomes empty, longer text is cut and shorter text is space-filled on the
            // right. For example, Pad("Sofia", 8) gives "Sofia   " and Pad("ABCDEFGHIJ", 4) gives
            // "ABCD".
            value = value ?? string.Empty;
            if (value.Length > length) value = value.Substring(0, length);
            return value.PadRight(length);
        }

        private static string PadLeft(string value, int length)
        {
            // Truncation keeps the leftmost characters, and the value is then right-aligned. For
            // example, "12345" in width 9 becomes "    12345".
            value = value ?? string.Empty;
            if (value.Length > length) value = value.Substring(0, length);
            return value.PadLeft(length);
        }

        private static string FormatDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        private static string FormatDateValue(string value)
        {
            // A missing date keeps the column width as 10 spaces.
            if (string.IsNullOrEmpty(value)) return Pad("", 10);

            DateTime dt;
            // The invariant culture is tried first, so an ambiguous string such as "03/04/2024" is
            // read month-first before the exact format list is consulted.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt.ToString("yyyy-MM-dd");
            if (DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "dd.MM.yyyy", "dd/MM/yyyy", "MM/dd/yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt.ToString("yyyy-MM-dd");

            // Values that are not dates are truncated or padded to 10 chars.
            return value.Length >= 10 ? value.Substring(0, 10) : Pad(value, 10);
        }

        private static string ExtractStreet(string address)
        {
            // The address is returned unchanged, with only null mapped to empty.
            return address ?? string.Empty;
        }

        private static string BuildCompanyCityAddress(CompanyRecord company)
        {
            // Only non-empty parts are joined. City "Sofia" with no address gives "Sofia", and
            // neither gives an empty string, which becomes 80 spaces in the header.
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(company.City)) parts.Add(company.City);
            if (!string.IsNullOrEmpty(company.Address)) parts.Add(company.Address);
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Activity field value lookup by field Label.
        /// </summary>
        private sealed class ActivityFieldReader
        {
            /// <summary>
            /// Each lookup fails soft: a missing label, type, field or value yields an empty
            /// string, so unmapped fields become blank columns instead of errors.
            /// </summary>
            private readonly CrmActivity activity;
            private readonly FiskalSerExportMapping mapping;
            private readonly CrmActivityTypeDefinition type;

            public ActivityFieldReader(CrmActivity activity, FiskalSerExportMapping mapping)
            {
                this.activity = activity;
                this.mapping = mapping;
                // The type definition is read once here and reused for every lookup on this
                // activity.
                this.type = activity.ActivityTypeDefinition;
            }

            public string ResolveFieldValue(string mapKey)
            {
                var targetLabel = mapping.GetMappedLabel(mapKey);
                // Both an unmapped key and an activity without a type definition short-circuit to
                // empty.
                if (string.IsNullOrEmpty(targetLabel) || type == null)
                    return string.Empty;

                // Labels are compared ignoring case, and if several fields share a label the first
                // one wins.
                var field = type.Fields.FirstOrDefault(f => string.Equals(f.Label, targetLabel, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    return string.Empty;

                // Values are stored by the field Id in string form, not by label.
                return activity.GetFieldValue(field.Id.ToString()) ?? string.Empty;
            }
        }
    }
}
