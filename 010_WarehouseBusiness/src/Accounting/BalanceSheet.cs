/*
 * Builds a balance sheet with plan, opening and real columns from per-account balances and an
 * optional annual plan, laid out by the row template of the accounting policy's sector. Income and
 * expense accounts are folded into the year's result, and the other accounts are summed per
 * numeric code. Detail rows add the accounts whose codes fall in their ranges, the result row
 * takes the folded result, and subtotals and totals are summed from their parts until no value
 * changes. The output applies each row's Menos flag, reads the two totals from rows 87 and 151,
 * and lists accounts with a balance that no detail row claimed.
 */
using Warehouse.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Warehouse.Business.Accounting
{
    /// <summary>Un renglón del balance: la etiqueta con que lo verá el usuario, su tipo, su sección y sus rangos de cuentas o sus partes.</summary>
    public class BsLineDef
    {
        /// <summary>
        /// Row number. Subtotal and total rows name their parts by these numbers, and Build reads
        /// the two totals from rows 87 and 151.
        /// </summary>
        public int Fila;
        public string Label;
        public BsKind Kind;
        public BsSection Section;
        /// <summary>
        /// When set, Build negates the row's columns on output, after subtotals have already summed
        /// its stored values.
        /// </summary>
        public bool Menos;
        /// <summary>
        /// Inclusive code ranges that a detail row sums. A null array matches no account, so the
        /// row stays at zero.
        /// </summary>
        public (int Del, int Al)[] Ranges;
        /// <summary>
        /// Row numbers whose values a subtotal or total adds. A part may itself be a subtotal.
        /// </summary>
        public int[] Parts;
        public bool Review;

        public BsLineDef(int fila, string label, BsKind kind, BsSection section,
            (int, int)[] ranges = null, int[] parts = null, bool menos = false, bool review = false)
        {
            Fila = fila;
            Label = label;
            Kind = kind;
            Section = section;
            Ranges = ranges;
            Parts = parts;
            Menos = menos;
            Review = review;
        }
    }

    /// <summary>One row of the statement, in the order and wording of the template.</summary>
    public class BalanceSheetRow
    {
        public string Label { get; set; } = string.Empty;
        public int Fila { get; set; }
        /// <summary>
        /// Build writes the lowercased BsKind name here, so BsKind.Detail gives this same default.
        /// </summary>
        public string Kind { get; set; } = "detail";
        public bool Menos { get; set; }
        /// <summary>La línea tiene que ser confirmada por el responsable.</summary>
        public bool Review { get; set; }
        public double Plan { get; set; }
        public double Apertura { get; set; }
        public double Real { get; set; }
    }

    /// <summary>An account that reached no row of the statement.</summary>
    public class UnmappedAccount
    {
        public string Code { get; set; } = string.Empty;
        public double Apertura { get; set; }
        public double Real { get; set; }
    }

    /// <summary>
    /// Balance general con columnas de plan, apertura y real. Los renglones sueltos suman sus cuentas;
    /// los subtotales y totales se suman de sus partes.
    /// </summary>
    public class BalanceSheet
    {
        public List<BalanceSheetRow> Rows { get; } = new List<BalanceSheetRow>();
        public List<UnmappedAccount> Unmapped { get; } = new List<UnmappedAccount>();
        public double TotalActivoReal { get; private set; }
        public double TotalPasivoPatrimonioReal { get; private set; }
        /// <summary>
        /// Totals within one cent count as balanced: 1000.004 against 1000.00 differ by 0.004 and
        /// pass.
        /// </summary>
        public bool IsBalanced => Math.Abs(TotalActivoReal - TotalPasivoPatrimonioReal) < 0.01;

        /// <summary>
        /// Builds without a plan, so planResult and every detail plan stay at zero and all Plan
        /// columns come out zero.
        /// </summary>
        public static BalanceSheet Build(IEnumerable<ObjectsContainer<string, int, double, double>> balances)
        {
            return Build(balances, null);
        }

        public static BalanceSheet Build(
            IEnumerable<ObjectsContainer<string, int, double, double>> balances,
            IEnumerable<ObjectsContainer<string, int, double>> annualPlan)
        {
            var sheet = new BalanceSheet();

            // Plan anual por cuenta; ingresos y gastos van al plan del resultado.
            var plan = new Dictionary<int, double>();
            double planResult = 0;
            // Codes that do not parse as integers are skipped before the type is checked, so they
            // reach neither the plan nor the result. Income plans add to the result plan and
            // expense plans subtract: an income plan of 5000 and an expense plan of 3000 give
            // 2000.
            foreach (var af in annualPlan ?? Enumerable.Empty<ObjectsContainer<string, int, double>>())
            {
                int code;
                if (!int.TryParse((af.Value1 ?? string.Empty).Trim(), out code))
                    continue;
                if (af.Value2 == (int)AccountType.Income)
                {
                    planResult += af.Value3;
                    continue;
                }
                if (af.Value2 == (int)AccountType.Expense)
                {
                    planResult -= af.Value3;
                    continue;
                }
                // Repeated codes accumulate, and a missing key starts at zero.
                plan.TryGetValue(code, out double ya);
                plan[code] = ya + af.Value3;
            }

            // Columnas real y apertura por código de cuenta.
            var real = new Dictionary<int, (double Apertura, double Real)>();
            double resultApe = 0, resultReal = 0;
            var mapped = new HashSet<int>();
            foreach (var b in balances ?? Enumerable.Empty<ObjectsContainer<string, int, double, double>>())
            {
                if (!int.TryParse((b.Value1 ?? string.Empty).Trim(), out int code))
                    continue; // los agregados no tienen código numérico
                int type = b.Value2;
                // Both columns are negated into the result: an income balance of -1000 and an
                // expense balance of 600 give a real result of 1000 - 600 = 400.
                if (type == (int)AccountType.Income || type == (int)AccountType.Expense)
                {
                    // Ingresos y gastos forman el resultado del ejercicio.
                    resultApe += -b.Value3;
                    resultReal += -b.Value4;
                    continue;
                }
                // Value3 feeds the opening column and Value4 the real one. Several rows with the
                // same code are added together.
                if (real.TryGetValue(code, out var ya))
                    real[code] = (ya.Apertura + b.Value3, ya.Real + b.Value4);
                else
                    real[code] = (b.Value3, b.Value4);
            }

            // The template depends on the policy's sector. vals and plans, keyed by row number,
            // hold the values before Menos is applied; the compound pass and the output both read
            // them.
            var lines = BalanceSheetTemplate.LinesFor(AccountingPolicy.LoadSafe().Sector);
            var vals = new Dictionary<int, (double Apertura, double Real)>();
            var plans = new Dictionary<int, double>();

            // Sueltos: suma de sus cuentas. Resultado: la utilidad del ejercicio.
            foreach (var l in lines)
            {
                if (l.Kind == BsKind.Detail)
                {
                    double ape = 0, rea = 0, pl = 0;
                    // Every account is tested against the row's ranges. An account inside the
                    // ranges of two detail rows counts in both, and mapped records it so it is not
                    // reported as unmapped.
                    foreach (var kv in real)
                        if (InRanges(kv.Key, l.Ranges))
                        {
                            ape += kv.Value.Apertura;
                            rea += kv.Value.Real;
                            mapped.Add(kv.Key);
                        }
                    foreach (var kv in plan)
                        if (InRanges(kv.Key, l.Ranges)) pl += kv.Value;
                    // Sections other than Asset are negated so their balances show on the opposite
                    // side: a liability balance of -500 becomes 500.
                    if (l.Section != BsSection.Asset) { ape = -ape; rea = -rea; }
                    // The plan of a Menos row is negated when stored, so subtotals add it with
                    // that sign. The output step negates it once more.
                    if (l.Menos) pl = -pl;
                    vals[l.Fila] = (Math.Round(ape, 2), Math.Round(rea, 2));
                    plans[l.Fila] = Math.Round(pl, 2);
                }
                else if (l.Kind == BsKind.Result)
                {
                    // The result row ignores ranges and takes the folded income and expense
                    // totals.
                    vals[l.Fila] = (Math.Round(resultApe, 2), Math.Round(resultReal, 2));
                    plans[l.Fila] = Math.Round(planResult, 2);
                }
            }

            // Subtotales y totales: suma de sus partes, que pueden ser a su vez subtotales; se vuelve a
            // pasar hasta que ninguno cambie.
            var compound = lines.Where(l => l.Kind == BsKind.Subtotal || l.Kind == BsKind.Total).ToList();
            // One pass per compound row plus one lets a chain of nested subtotals settle even when
            // a part comes after the row that uses it. The loop stops at the first pass with no
            // change, and the bound ends it if values never settle.
            for (int pass = 0; pass < compound.Count + 1; pass++)
            {
                bool changed = false;
                foreach (var l in compound)
                {
                    double ape = 0, rea = 0, pl = 0;
                    foreach (int f in l.Parts ?? Array.Empty<int>())
                    {
                        // Parts with no stored value add nothing.
                        if (vals.TryGetValue(f, out var v)) { ape += v.Apertura; rea += v.Real; }
                        if (plans.TryGetValue(f, out var p)) pl += p;
                    }
                    ape = Math.Round(ape, 2);
                    rea = Math.Round(rea, 2);
                    pl = Math.Round(pl, 2);
                    // A row counts as changed when it has no value yet or when any of its three
                    // rounded columns differs.
                    if (!vals.TryGetValue(l.Fila, out var cur) || cur.Apertura != ape || cur.Real != rea
                        || !plans.TryGetValue(l.Fila, out var curp) || curp != pl)
                    {
                        vals[l.Fila] = (ape, rea);
                        plans[l.Fila] = pl;
                        changed = true;
                    }
                }
                if (!changed) break;
            }

            foreach (var l in lines)
            {
                // Rows with no stored value come out as zero.
                vals.TryGetValue(l.Fila, out var v);
                plans.TryGetValue(l.Fila, out var p);
                // Menos is applied to opening and real only at this point, so subtotals have
                // already summed the unflipped values.
                double a = l.Menos ? -v.Apertura : v.Apertura;
                double r = l.Menos ? -v.Real : v.Real;
                double pp = l.Menos ? -p : p;
                sheet.Rows.Add(new BalanceSheetRow
                {
                    Fila = l.Fila,
                    Label = l.Label,
                    Kind = l.Kind.ToString().ToLowerInvariant(),
                    Menos = l.Menos,
                    Review = l.Review,
                    Plan = Math.Round(pp, 2),
                    Apertura = Math.Round(a, 2),
                    Real = Math.Round(r, 2)
                });
            }

            // Both totals come from fixed row numbers. If the template has no such row, the total
            // stays zero.
            if (vals.TryGetValue(87, out var activoT)) sheet.TotalActivoReal = activoT.Real;
            if (vals.TryGetValue(151, out var pasivoT)) sheet.TotalPasivoPatrimonioReal = pasivoT.Real;

            // Cuentas con saldo que no cayeron en ningún renglón.
            foreach (var u in real)
            {
                // An account is reported only when no detail row claimed it and its opening or
                // real balance exceeds half a cent.
                if (mapped.Contains(u.Key)) continue;
                if (Math.Abs(u.Value.Apertura) > 0.005 || Math.Abs(u.Value.Real) > 0.005)
                    sheet.Unmapped.Add(new UnmappedAccount
                    {
                        Code = u.Key.ToString(),
                        Apertura = Math.Round(u.Value.Apertura, 2),
                        Real = Math.Round(u.Value.Real, 2)
                    });
            }
            // Codes sort as strings in ordinal order, so "100" comes before "20".
            sheet.Unmapped.Sort((a, b) => string.CompareOrdinal(a.Code, b.Code));
            return sheet;
        }

        /// <summary>
        /// Both bounds are inclusive: codes 1100 and 1199 both match the range (1100, 1199).
        /// </summary>
        private static bool InRanges(int code, (int Del, int Al)[] ranges)
        {
            if (ranges == null) return false;
            foreach (var r in ranges)
                if (code >= r.Del && code <= r.Al) return true;
            return false;
        }

        /// <summary>Balance al fin de un mes del ejercicio.</summary>
        public static BalanceSheet ForMonth(int year, int month)
        {
            var from = new DateTime(year, 1, 1);
            // The period always starts on 1 January and ends one second before the next month
            // begins, so month 3 runs up to 23:59:59 on the last day of March.
            var to = new DateTime(year, month, 1).AddMonths(1).AddSeconds(-1);
            DataProvider provider = BusinessDomain.DataAccessProvider;
            return Build(provider.GetBalanceSheetBalances(from, to),
                provider.GetAnnualBudgetByAccount(year));
        }
    }
}
