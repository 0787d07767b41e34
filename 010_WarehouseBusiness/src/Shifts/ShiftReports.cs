/*
 * Builds the management shift reports as lists of key/value ReportLine rows and renders them as
 * fixed-width text. Build sends a short report name to one builder; each builder writes a title
 * and ID header, then fills lines from the shift entity, cashbook detail rows, the parsed cash
 * count, or queries through BusinessDomain.DataAccessProvider. Amounts become strings through
 * Money and quantities through an invariant "0.###" format, while lines with an empty value act as
 * headings or blank spacers. DesktopName and ShortName translate between short names and desktop
 * screen constants, and Title gives the translated caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Shifts
{
    /// <summary>
    /// The management shift reports (balance, sales by item, currencies, inventory).
    /// </summary>
    public static class ShiftReports
    {
        public const string Balance = "balance";
        public const string Items = "items";
        public const string Currencies = "currencies";
        public const string Inventory = "inventory";
        public const string Consumed = "consumed";

        /// <summary>
        /// Lists the five report names, spelled as literals rather than through the constants
        /// above, so a renamed constant has to be changed here too.
        /// </summary>
        public static readonly string[] All =
        {
            "balance",
            "items",
            "currencies",
            "inventory",
            "consumed"
        };

        /// <summary>Constant name of the classic desktop screen for the report.</summary>
        public static string DesktopName(string name)
        {
            // A name not listed, including null, falls through the discard arm and comes back
            // unchanged, so the mapping never throws.
            return name switch
            {
                "balance" => "STReceiptReportsShiftBalance",
                "items" => "STReceiptReportsSalesByItem",
                "currencies" => "STReceiptReportsCurrencies",
                "inventory" => "STReceiptReportsInventoryGroups",
                "consumed" => "STReceiptReportsConsumedItems",
                _ => name,
            };
        }

        /// <summary>Lowercase short name extracted from a STReceiptReportsXxx constant.</summary>
        public static string ShortName(string desktopName)
        {
            // Null is checked before each StartsWith, and a null or unknown constant is returned
            // as is; items and inventory match by prefix, so STReceiptReportsInventoryGroups gives
            // inventory.
            if (desktopName == "STReceiptReportsShiftBalance") return "balance";
            if (desktopName != null && desktopName.StartsWith("STReceiptReportsSalesByItem", StringComparison.Ordinal)) return "items";
            if (desktopName == "STReceiptReportsCurrencies") return "currencies";
            if (desktopName != null && desktopName.StartsWith("STReceiptReportsInventory", StringComparison.Ordinal)) return "inventory";
            if (desktopName == "STReceiptReportsConsumedItems") return "consumed";
            return desktopName;
        }

        /// <summary>
        /// Same pass-through rule as DesktopName: a name not listed is returned untranslated.
        /// </summary>
        public static string Title(string name)
        {
            return name switch
            {
                "balance" => Translator.GetString("Cash balance"),
                "items" => Translator.GetString("Sales by item"),
                "currencies" => Translator.GetString("Currencies"),
                "inventory" => Translator.GetString("Inventory by items and groups"),
                "consumed" => Translator.GetString("Consumed items"),
                _ => name,
            };
        }

        /// <summary>
        /// Builds the lines of a report. <paramref name="details"/> can be null.
        /// </summary>
        public static List<ReportLine> Build(string name, Warehouse.Business.Entities.Shift shift, List<ShiftDetailRow> details, ShiftTotals totals)
        {
            // Every other name, including balance, null or a misspelling, produces the cash
            // balance, the only builder that uses details and totals; totals must then be non-null
            // because CashBalance reads it directly.
            switch (name)
            {
                case "items":
                    return SalesByItem(shift);

                case "currencies":
                    return CurrenciesOf(shift);

                case "inventory":
                    return InventoryOf(shift);

                case "consumed":
                    return ConsumedOf(shift);

                default:
                    return CashBalance(shift, details, totals);
            }
        }

        /// <summary>Renders lines as monospaced text (secondary columns right aligned).</summary>
        public static string ToText(IEnumerable<ReportLine> lines, int width = 42)
        {
            StringBuilder b = new StringBuilder();
            foreach (ReportLine line in lines)
            {
                // A line without a value is written as its key alone, so headings stay unpadded
                // and an empty key gives a blank line.
                if (string.IsNullOrEmpty(line.Value))
                {
                    b.AppendLine(line.Key);
                    continue;
                }

                // The key gets the width left after the value and one space, never less than 1;
                // e.g. width 42 and value 12.50 (5 chars) leave 36, so the key is padded or cut to
                // 36 and the row is 42 characters. A value of 41 or more characters still gets a
                // 1-character key, so that row runs past width.
                int keyWidth = Math.Max(1, width - line.Value.Length - 1);
                string key = line.Key.Length > keyWidth ? line.Key.Substring(0, keyWidth) : line.Key.PadRight(keyWidth);
                b.Append(key).Append(' ').AppendLine(line.Value);
            }
            // TrimEnd drops the final newline and any trailing blank lines left by the spacers
            // that builders add at the end.
            return b.ToString().TrimEnd();
        }

        private static bool IsSale(ShiftDetailRow row)
        {
            // Rows with Opertype or TypeId equal to 8 count as sales; CashBalance uses this to
            // split Profit between the Cash and Other Income figures.
            return row.Opertype == 8 || row.TypeId == 8;
        }

        private static string Money(double value)
        {
            return Currency.ToString(value, PriceType.Sale);
        }

        /// <summary>
        /// The default empty value makes the line a heading or spacer in ToText.
        /// </summary>
        private static ReportLine Line(string key, string value = "")
        {
            return new ReportLine { Key = key, Value = value };
        }

        private static ReportLine Line(string key, double value)
        {
            return new ReportLine { Key = key, Value = Money(value) };
        }

        public static List<ReportLine> CashBalance(
            Warehouse.Business.Entities.Shift shift,
            List<ShiftDetailRow> details,
            ShiftTotals totals)
        {
            List<ReportLine> lines = new List<ReportLine>();

            // The company header is skipped when no current company is set, and address and tax
            // number are added only when they hold text.
            CompanyRecord company = BusinessDomain.CurrentCompany;
            if (company != null)
            {
                lines.Add(Line(company.Name ?? string.Empty));
                if (!string.IsNullOrWhiteSpace(company.Address))
                {
                    lines.Add(Line(company.Address));
                }
                if (!string.IsNullOrWhiteSpace(company.TaxNumber))
                {
                    lines.Add(Line(Translator.GetString("VAT number:"), company.TaxNumber));
                }
            }

            lines.Add(Line(Translator.GetString("Cash balance")));
            lines.Add(Line(Translator.GetString("ID:"), shift.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            lines.Add(Line(Translator.GetString("From:"), shift.DateTimeOpen.ToString("yyyy-MM-dd HH:mm")));
            // An open shift has no close time yet, so the To: line uses the current clock.
            lines.Add(Line(Translator.GetString("To:"), (shift.IsOpen ? DateTime.Now : shift.DateTimeClose).ToString("yyyy-MM-dd HH:mm")));
            // Names stored on the shift win; only when they are null are location and user looked
            // up by id, and a missing record gives an empty value.
            lines.Add(Line(Translator.GetString("Location:"), shift.LocationName ?? Warehouse.Business.Entities.Location.GetById(shift.LocationId)?.Name ?? string.Empty));
            lines.Add(Line(Translator.GetString("Opened by:"), shift.UserName ?? Warehouse.Business.Entities.User.GetById(shift.UserId)?.Name ?? string.Empty));
            lines.Add(Line(string.Empty));

            // Null details count as no movements, so both sums come out 0 and the itemized
            // sections are left out.
            List<ShiftDetailRow> rows = details ?? new List<ShiftDetailRow>();

            // Cash is the Profit of sale rows and Other Income the Profit of every other row,
            // while Initial, Expenses and Balance come from totals rather than the rows.
            double sales = rows.Where(r => IsSale(r)).Sum(r => r.Profit);
            double incomings = rows.Where(r => !IsSale(r)).Sum(r => r.Profit);

            lines.Add(Line(Translator.GetString("Initial:"), totals.Open));
            lines.Add(Line(Translator.GetString("Cash:"), sales));
            lines.Add(Line(Translator.GetString("Other Income:"), incomings));
            lines.Add(Line(Translator.GetString("Expenses:"), totals.Expense));
            lines.Add(Line(Translator.GetString("Balance:"), totals.Expected));
            lines.Add(Line(string.Empty));

            // If the payment query throws, the message goes to standard error and the report goes
            // on without that block; a null or empty result also leaves it out.
            try
            {
                List<ObjectsContainer<string, double>> payments = BusinessDomain.DataAccessProvider.GetSalesByPaymentsShift(shift.Id) ?? new List<ObjectsContainer<string, double>>();
                if (payments.Count > 0)
                {
                    lines.Add(Line(Translator.GetString("Payments:")));
                    foreach (ObjectsContainer<string, double> payment in payments)
                    {
                        lines.Add(Line("  " + payment.Value1, payment.Value2));
                    }
                    // This total sums the listed payment amounts and does not come from totals.
                    lines.Add(Line(Translator.GetString("Total:"), payments.Sum(i => i.Value2)));
                    lines.Add(Line(string.Empty));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[shift] cobros por forma de pago: " + ex.Message);
            }

            // Each row with a positive Expense is listed, labelled by its Description or, when
            // that is blank, by its TypeName.
            List<ShiftDetailRow> expenseRows = rows.Where(r => r.Expense > 0).ToList();
            if (expenseRows.Count > 0)
            {
                lines.Add(Line(Translator.GetString("Expenses:")));
                foreach (ShiftDetailRow row in expenseRows)
                {
                    lines.Add(Line("  " + (string.IsNullOrWhiteSpace(row.Description) ? row.TypeName : row.Description), row.Expense));
                }
                lines.Add(Line(string.Empty));
            }

            // Only non-sale rows with positive Profit are itemized, while the Other Income figure
            // above sums the Profit of every non-sale row.
            List<ShiftDetailRow> incomingRows = rows.Where(r => r.Profit > 0 && !IsSale(r)).ToList();
            if (incomingRows.Count > 0)
            {
                lines.Add(Line(Translator.GetString("Other Incomings:")));
                foreach (ShiftDetailRow row in incomingRows)
                {
                    lines.Add(Line("  " + (string.IsNullOrWhiteSpace(row.Description) ? row.TypeName : row.Description), row.Profit));
                }
                lines.Add(Line(string.Empty));
            }

            // Withdrawal, final count and difference appear only for a closed shift.
            if (shift.IsClosed)
            {
                lines.Add(Line(Translator.GetString("Withdrawal:"), shift.TotalWithdrawal));
                lines.Add(Line(Translator.GetString("Final:"), shift.TotalFinal));

                double diff = shift.DiffClose;
                // A difference above 0.004 is labelled Missing, anything else Remaining, and the
                // sign is dropped; e.g. 2.5 shows Missing with 2.5, -1.2 shows Remaining with 1.2,
                // and 0.003 counts as Remaining.
                lines.Add(Line((diff > 0.004 ? Translator.GetString("Missing") : Translator.GetString("Remaining")) + ":", Math.Abs(diff)));
            }

            return lines;
        }

        public static List<ReportLine> SalesByItem(Warehouse.Business.Entities.Shift shift)
        {
            List<ReportLine> lines = new List<ReportLine>
            {
                Line(Translator.GetString("Sales by item")),
                Line(Translator.GetString("ID:"), shift.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Line(string.Empty)
            };

            // Aggregate per item: columns 0 group, 1 item, 2 qty, 3 total, 4 VAT.
            List<(string Group, string Item, double Qty, double Total, double Vat)> items = new List<(string Group, string Item, double Qty, double Total, double Vat)>();
            // The query sums quantity, price total and VAT per item over operations of type 2 with
            // Acct above 0 in this shift, and also groups by whether the row has a parent detail,
            // so one item can come back twice: once alone and once as a component.
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(@"
            SELECT g.Name AS Item, IFNULL(gg.Name, '') AS GroupName, SUM(o.Qtty) AS Qty,
                   SUM(o.Qtty * o.PriceOut) AS Total, SUM(o.Qtty * o.VATOut) AS Vat,
                   CASE WHEN o.ParentDetailID > 0 THEN 1 ELSE 0 END AS IsComponent
              FROM operations o
              INNER JOIN goods g ON g.ID = o.GoodID
              LEFT JOIN goodsgroups gg ON gg.ID = g.GroupID
             WHERE o.OperType = 2 AND o.Acct > 0 AND o.ShiftID = @shift
             GROUP BY g.ID, g.Name, gg.Name, CASE WHEN o.ParentDetailID > 0 THEN 1 ELSE 0 END
             ORDER BY gg.Name, g.Name",
                new Warehouse.Data.DbParam("shift", shift.Id)))
            {
                while (reader.Read())
                {
                    bool component = ToDouble(reader["IsComponent"]) > 0;
                    items.Add((
                        Convert.ToString(reader["GroupName"]) ?? string.Empty,
                        (component ? "- " : string.Empty) + (Convert.ToString(reader["Item"]) ?? string.Empty),
                        ToDouble(reader["Qty"]),
                        ToDouble(reader["Total"]),
                        ToDouble(reader["Vat"])));
                }
            }

            double grand = 0, grandVat = 0, grandQty = 0;
            // GroupBy keeps groups in the order their first row arrives, which follows the query's
            // group-then-item ordering; an empty group name gets the No group heading.
            foreach (IGrouping<string, (string Group, string Item, double Qty, double Total, double Vat)> group in items.GroupBy(r => r.Group))
            {
                lines.Add(Line(string.IsNullOrEmpty(group.Key) ? Translator.GetString("No group") : group.Key));
                foreach ((string Group, string Item, double Qty, double Total, double Vat) row in group)
                {
                    lines.Add(Line("  " + row.Item));
                    // Quantity prints with up to three decimals in invariant culture, e.g. 2.5
                    // gives "2.5 x" and 3 gives "3 x", beside the line total.
                    lines.Add(Line("    " + row.Qty.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " x", row.Total));
                    // Grand totals run across all groups; VAT is shown only in the grand totals,
                    // not per item or group.
                    grand += row.Total;
                    grandVat += row.Vat;
                    grandQty += row.Qty;
                }
                lines.Add(Line("  " + Translator.GetString("Subtotal:"), group.Sum(r => r.Total)));
            }

            lines.Add(Line(string.Empty));
            lines.Add(Line(Translator.GetString("Quantity:"), grandQty.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)));
            lines.Add(Line(Translator.GetString("VAT:"), grandVat));
            lines.Add(Line(Translator.GetString("Total:"), grand));
            return lines;
        }

        public static List<ReportLine> CurrenciesOf(Warehouse.Business.Entities.Shift shift)
        {
            List<ReportLine> lines = new List<ReportLine>
            {
                Line(Translator.GetString("Currencies")),
                Line(Translator.GetString("ID:"), shift.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Line(string.Empty)
            };

            // ParseDetails turns the saved count text into per-stage dictionaries; a null result
            // means no count was saved.
            ShiftCountResumen details = ShiftMath.ParseDetails(shift.Details);

            // The local function shares lines and details with the method and runs only after the
            // null check below, so details is non-null inside it. Each dictionary maps a currency
            // name to denomination keys and their values.
            void Section(string title, Dictionary<string, Dictionary<string, double>> dic)
            {
                if (dic == null || dic.Count == 0) return;

                lines.Add(Line(title));
                double totalBase = 0;

                foreach (KeyValuePair<string, Dictionary<string, double>> currency in dic)
                {
                    // A currency missing from CurrencyRate, or with a rate of 0 or less, uses 1,
                    // and the rate is printed after the name only when it differs from 1 by more
                    // than 0.000001.
                    double rate = details.CurrencyRate.TryGetValue(currency.Key, out double r) && r > 0 ? r : 1;
                    double total = 0;
                    lines.Add(Line("  " + currency.Key + (Math.Abs(rate - 1) > 0.000001 ? " (" + rate.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + ")" : string.Empty)));

                    // Denominations are listed from largest to smallest by numeric value, and keys
                    // that do not parse sort as 0 and so come last.
                    foreach (KeyValuePair<string, double> denom in currency.Value.OrderByDescending(p => double.TryParse(p.Key, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0))
                    {
                        double d = double.TryParse(denom.Key, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double parsed) ? parsed : 0;
                        // A key of 0 or less, or one that does not parse, holds an amount rather
                        // than a count, so its value is added directly.
                        if (d <= 0)
                        {
                            total += denom.Value;
                            lines.Add(Line("    " + Translator.GetString("Amount:"), denom.Value));
                            continue;
                        }

                        // Otherwise the value is a count of that denomination: key 20 with value 3
                        // adds 60 and prints 20 x 3.
                        total += d * denom.Value;
                        lines.Add(Line("    " + d.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " x " + denom.Value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), d * denom.Value));
                    }

                    lines.Add(Line("  " + Translator.GetString("Total:") + " " + currency.Key, total));
                    // The section total converts each currency through its rate; e.g. 100 in a
                    // currency with rate 2.7 adds 270.
                    totalBase += total * rate;
                }

                lines.Add(Line(Translator.GetString("Total:"), totalBase));
                lines.Add(Line(string.Empty));
            }

            // Without a saved count only the header and a notice are returned.
            if (details == null)
            {
                lines.Add(Line(Translator.GetString("No count was saved.")));
                return lines;
            }

            // Null or empty stage dictionaries are skipped inside Section, so a shift with only an
            // opening count shows one section.
            Section(Translator.GetString("Initial cash"), details.OpenDic);
            Section(Translator.GetString("Final cash"), details.FinalDic);
            Section(Translator.GetString("Withdrawal cash"), details.WithdrawalDic);

            return lines;
        }

        public static List<ReportLine> InventoryOf(Warehouse.Business.Entities.Shift shift)
        {
            // An open shift reports stock as of now, a closed one as of its close time.
            DateTime toWhen = shift.IsOpen ? BusinessDomain.Now : shift.DateTimeClose;
            List<ReportLine> lines = new List<ReportLine>
            {
                Line(Translator.GetString("Inventory by items and groups"))
            };
            lines.Add(Line(Translator.GetString("ID:"), shift.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            lines.Add(Line(Translator.GetString("To:"), toWhen.ToString("yyyy-MM-dd HH:mm")));
            // The location named and queried is the shift's DiscountLocationId, not its
            // LocationId.
            lines.Add(Line(Translator.GetString("Location:"), Warehouse.Business.Entities.Location.GetById(shift.DiscountLocationId)?.Name ?? string.Empty));
            lines.Add(Line(string.Empty));

            AppendItems(lines, BusinessDomain.DataAccessProvider.GetInventoryGroups<Item>(toWhen, shift.DiscountLocationId));
            return lines;
        }

        public static List<ReportLine> ConsumedOf(Warehouse.Business.Entities.Shift shift)
        {
            DateTime toWhen = shift.IsOpen ? BusinessDomain.Now : shift.DateTimeClose;
            List<ReportLine> lines = new List<ReportLine>
            {
                Line(Translator.GetString("Consumed items"))
            };
            lines.Add(Line(Translator.GetString("ID:"), shift.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            lines.Add(Line(Translator.GetString("From:"), shift.DateTimeOpen.ToString("yyyy-MM-dd HH:mm")));
            lines.Add(Line(Translator.GetString("To:"), toWhen.ToString("yyyy-MM-dd HH:mm")));
            lines.Add(Line(Translator.GetString("Location:"), Warehouse.Business.Entities.Location.GetById(shift.DiscountLocationId)?.Name ?? string.Empty));
            lines.Add(Line(string.Empty));

            // Consumption covers the whole shift, from its open time up to now or the close time.
            AppendItems(lines, BusinessDomain.DataAccessProvider.GetConsumedItems<Item>(shift.DateTimeOpen, toWhen, shift.DiscountLocationId));
            return lines;
        }

        private static void AppendItems(List<ReportLine> lines, IEnumerable<Item> items)
        {
            bool any = false;
            string current = null;

            // A null sequence and null items are skipped; any records whether something was
            // printed, so an empty result still gets a notice line.
            foreach (Item item in items ?? Enumerable.Empty<Item>())
            {
                if (item == null) continue;
                any = true;

                // Name2 serves as the group heading, and a new heading is written whenever it
                // differs from the previous item's, so items must arrive ordered by group or a
                // heading repeats. Since current starts as null, the first item always gets a
                // heading, No group when Name2 is empty.
                string group = item.Name2 ?? string.Empty;
                if (current != group)
                {
                    lines.Add(Line(string.IsNullOrEmpty(group) ? Translator.GetString("No group") : group));
                    current = group;
                }

                // The unit is appended in brackets only when set, and the quantity prints with up
                // to three decimals.
                string unit = string.IsNullOrWhiteSpace(item.MUnit) ? string.Empty : " (" + item.MUnit + ")";
                lines.Add(Line("  " + item.Name + unit, item.Quantity.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)));
            }

            if (!any)
            {
                lines.Add(Line(Translator.GetString("Nothing to show.")));
            }
        }

        private static double ToDouble(object value)
        {
            // Database nulls become 0; other values convert with invariant culture, so a string
            // value must use a dot as decimal separator.
            return value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
