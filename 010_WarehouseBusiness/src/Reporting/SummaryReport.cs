/*
 * Builds the summary report for a date range. It narrows the location and location groups to what
 * the user is locked to and loads the raw summary data. Each entity row is then closed with
 * derived cost, amount, profit and cost percentage columns, and the rows are summed into totals.
 * The other lists come from the raw data with blank names filled in and names translated, stock
 * cover is derived from sales per day, and totals for the preceding period of equal length are
 * loaded for comparison. Column 9 of a row is read as a currency id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
    public sealed class SummaryReport
    {
        /// <summary>
        /// Indexes of the two columns CloseRows appends after the 13 it copies from each raw row.
        /// </summary>
        public const int Profit = 13;
        public const int CostPercent = 14;

        public List<string> Columns { get; } = new List<string>();
        public double[] Totals { get; set; } = Array.Empty<double>();
        public double GoodsTotalAmount { get; set; }
        public List<SummaryEntity> Entities { get; } = new List<SummaryEntity>();
        public DateTime DateIni { get; set; }
        public DateTime DateEnd { get; set; }
        public string TotalsCurrency { get; set; } = string.Empty;
        public List<Warehouse.Data.SummaryAmount> TopGoods { get; set; } = new List<Warehouse.Data.SummaryAmount>();
        public List<Warehouse.Data.SummaryAmount> ByGroups { get; set; } = new List<Warehouse.Data.SummaryAmount>();
        public List<SummaryLocation> Locations { get; } = new List<SummaryLocation>();
        public List<Warehouse.Data.SummaryDay> ByDay { get; set; } = new List<Warehouse.Data.SummaryDay>();
        public List<Warehouse.Data.SummaryAmount> PaymentMix { get; set; } = new List<Warehouse.Data.SummaryAmount>();
        public List<Warehouse.Data.SummaryAmount> GoodsRanking { get; set; } = new List<Warehouse.Data.SummaryAmount>();
        public List<Warehouse.Data.SummaryHour> ByHour { get; set; } = new List<Warehouse.Data.SummaryHour>();
        public List<SummaryStockCover> StockCover { get; } = new List<SummaryStockCover>();
        public double[] PreviousTotals { get; set; } = Array.Empty<double>();

        public static SummaryReport Load(DateTime from, DateTime to, long locationId, Warehouse.Business.Entities.User user)
        {
            // A user locked to one location always gets that location, whatever was requested.
            if (user != null && user.LockedLocationId > 0)
            {
                locationId = user.LockedLocationId;
            }
            List<long> groups = LockedGroups(user);
            Warehouse.Data.SummaryData raw = BusinessDomain.DataAccessProvider.GetSummaryData(from, to, locationId, groups, false);

            SummaryReport report = new SummaryReport { DateIni = from, DateEnd = to };
            // Headers are the translated data-layer column names followed by the two derived
            // columns.
            report.Columns.AddRange(Warehouse.Data.SummaryColumns.Names.Select(c => Translator.GetString(c)));
            report.Columns.Add(Translator.GetString("Profit"));
            report.Columns.Add(Translator.GetString("Cost %"));

            List<double[]> rows = raw.Entities;
            // CloseRows replaces the rows in this list with their closed 15-column forms, which
            // then become the entity values.
            report.Totals = CloseRows(rows);

            List<Warehouse.Business.Entities.Location> visible = VisibleLocations(user);
            Dictionary<long, string> locationNames = visible.ToDictionary(l => l.Id, l => l.Name);
            Dictionary<long, string> currencyNames = Warehouse.Business.Entities.Currency.GetAll()
                .ToDictionary(c => c.Id, c => c.Name);
            foreach (double[] r in rows)
            {
                // Column 0 holds the entity id, looked up among the visible locations; an id that
                // is not found is shown as its number.
                long id = (long)r[0];
                report.Entities.Add(new SummaryEntity
                {
                    Id = id,
                    Name = locationNames.TryGetValue(id, out string name) ? name : id.ToString(),
                    Values = r,
                    Currency = CurrencyName(currencyNames, r)
                });
            }
            report.TotalsCurrency = CurrencyName(currencyNames, report.Totals);

            report.Locations.AddRange(visible.Select(l => new SummaryLocation { Id = l.Id, Name = l.Name }));

            report.TopGoods = raw.TopGoods;
            report.ByGroups = raw.ByGroups;
            // Groups without a name are listed under a translated "Others".
            foreach (Warehouse.Data.SummaryAmount add in report.ByGroups.Where(g => string.IsNullOrEmpty(g.Name)))
            {
                add.Name = Translator.GetString("Others");
            }
            report.ByDay = raw.ByDay;
            report.PaymentMix = raw.PaymentMix;
            foreach (Warehouse.Data.SummaryAmount pay in report.PaymentMix)
            {
                // Payment names are translated, and blank ones become "Other".
                pay.Name = string.IsNullOrEmpty(pay.Name) ? Translator.GetString("Other") : Translator.GetString(pay.Name);
            }
            report.GoodsRanking = raw.GoodsRanking;
            report.GoodsTotalAmount = raw.GoodsTotalAmount;
            report.ByHour = raw.ByHour;
            // An inclusive day count of at least 1: a range whose dates are six days apart counts
            // 7 days.
            double days = Math.Max(1, (to.Date - from.Date).TotalDays + 1);
            foreach (Warehouse.Data.SummaryStock s in raw.StockCover)
            {
                // Example: 14 sold over 7 days is 2 a day, so a stock of 10 covers 5 days; with no
                // sales Days is -1.
                double perDay = s.Sold / days;
                report.StockCover.Add(new SummaryStockCover
                {
                    Name = s.Name,
                    Stock = s.Stock,
                    PerDay = perDay,
                    Days = perDay > 0 ? s.Stock / perDay : -1
                });
            }
            report.PreviousTotals = LoadPreviousTotals(from, to, locationId, groups);
            return report;
        }

        /// <summary>
        /// Each raw row must have at least 13 columns; the rows are replaced in place in the
        /// caller's list.
        /// </summary>
        public static double[] CloseRows(List<double[]> rows)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                double[] row = rows[i];
                // Column 1 becomes column 1 minus column 6, and column 6 becomes columns 2 to 5
                // plus that difference. Profit is that amount less the outlay (column 8 minus
                // column 11), and the cost percent is the outlay over the amount: amount 120 with
                // outlay 30 gives profit 90 and 25.
                double cogs = row[1] - row[6];
                double amount = row[2] + row[3] + row[4] + row[5] + cogs;
                double outlay = row[8] - row[11];
                double[] closed = new double[15];
                Array.Copy(row, closed, 13);
                closed[1] = cogs;
                closed[6] = amount;
                closed[Profit] = amount - outlay;
                closed[CostPercent] = amount != 0 ? outlay / amount * 100 : 0;
                rows[i] = closed;
            }
            double[] totals = new double[15];
            if (rows.Count == 0)
            {
                return totals;
            }
            // Column 9 is copied from the first row instead of being summed, because it holds the
            // currency id that CurrencyName reads.
            for (int i = 0; i < CostPercent; i++)
            {
                if (i == 9)
                {
                    totals[i] = rows[0][i];
                    continue;
                }
                foreach (double[] row in rows)
                {
                    totals[i] += row[i];
                }
            }
            double totalOutlay = totals[8] - totals[11];
            // The total cost percent is computed from the summed columns rather than added up:
            // amounts 100 and 300 with outlays 50 and 60 give 110 / 400 * 100 = 27.5.
            totals[CostPercent] = totals[6] != 0 ? totalOutlay / totals[6] * 100 : 0;
            return totals;
        }

        /// <summary>
        /// The prior window has the same length and ends one second before from; any failure is
        /// logged and gives an empty array.
        /// </summary>
        private static double[] LoadPreviousTotals(DateTime from, DateTime to, long locationId, IList<long> groups)
        {
            try
            {
                TimeSpan span = to - from;
                Warehouse.Data.SummaryData prior = BusinessDomain.DataAccessProvider.GetSummaryData(
                    from - span - TimeSpan.FromSeconds(1), from - TimeSpan.FromSeconds(1), locationId, groups, true);
                return CloseRows(prior.Entities);
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                return Array.Empty<double>();
            }
        }

        /// <summary>
        /// Null means no group filter. A locked group with a code expands to every group whose code
        /// starts with that code; when the group is not found or has no code, only the locked
        /// group's id is used.
        /// </summary>
        private static List<long> LockedGroups(Warehouse.Business.Entities.User user)
        {
            if (user == null || user.LockedLocationGroupId <= 0)
            {
                return null;
            }
            Warehouse.Business.Entities.LocationsGroup locked = Warehouse.Business.Entities.LocationsGroup.GetById(user.LockedLocationGroupId);
            if (locked == null || string.IsNullOrEmpty(locked.Code))
            {
                return new List<long> { user.LockedLocationGroupId };
            }
            return Warehouse.Business.Entities.LocationsGroup.GetAll()
                .Where(g => g.Code != null && g.Code.StartsWith(locked.Code, StringComparison.Ordinal))
                .Select(g => g.Id)
                .ToList();
        }

        /// <summary>
        /// A locked location takes precedence over a locked group; with neither, all locations are
        /// visible.
        /// </summary>
        private static List<Warehouse.Business.Entities.Location> VisibleLocations(Warehouse.Business.Entities.User user)
        {
            List<Warehouse.Business.Entities.Location> all = Warehouse.Business.Entities.Location.GetAll().ToList();
            if (user == null)
            {
                return all;
            }
            if (user.LockedLocationId > 0)
            {
                return all.Where(l => l.Id == user.LockedLocationId).ToList();
            }
            List<long> groups = LockedGroups(user);
            if (groups != null)
            {
                return all.Where(l => groups.Contains(l.GroupId)).ToList();
            }
            return all;
        }

        /// <summary>
        /// Empty when the row is too short or its column 9 names no known currency.
        /// </summary>
        private static string CurrencyName(Dictionary<long, string> names, double[] values)
        {
            return values != null && values.Length > 9 && names.TryGetValue((long)values[9], out string name)
                ? name
                : string.Empty;
        }
    }
}
