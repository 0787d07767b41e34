namespace Warehouse.Business.Accounting;

/// <summary>Una fila de la relación.</summary>
public class FinancialPerformanceRow
{
    public int Fila { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Kind { get; set; } = "detail";   // "detail" | "subtotal"
    public bool Menos { get; set; }                // fila de entrada que resta
    public double PlanAnnual { get; set; }         // presupuesto anual
    public double PlanToDate { get; set; }         // presupuesto acumulado al mes
    public double Actual { get; set; }             // importe real del libro
}

/// <summary>Motor: cruza el saldo acumulado del libro por cuenta y los presupuestos por cuenta con la plantilla de <see cref="FinancialPerformanceTemplate"/>.</summary>
public class FinancialPerformance
{
    public List<FinancialPerformanceRow> Rows { get; } = new List<FinancialPerformanceRow>();
    /// <summary>Cuentas con saldo que la plantilla NO recoge.</summary>
    public List<string> Unmapped { get; } = new List<string>();
    /// <summary>
    /// Pre-tax result from row 40; 0 if that row is absent.
    /// </summary>
    public double ResultActual => Rows.FirstOrDefault(r => r.Fila == FinancialPerformanceTemplate.FilaUtilidadAntesImpuesto)?.Actual ?? 0;

    public static FinancialPerformance Build(
        IEnumerable<Warehouse.Data.ObjectsContainer<long, string, string, int, double, double>> accumulated,
        IEnumerable<Warehouse.Data.ObjectsContainer<string, int, double>> planAnnual = null,
        IEnumerable<Warehouse.Data.ObjectsContainer<string, int, double>> planToDate = null)
    {
        var performance = new FinancialPerformance();

        // ---- Saldo acumulado del libro por cuenta. ----
        var booksByCode = new Dictionary<int, double>();
        var booksLabel = new Dictionary<int, string>();
        foreach (var row in accumulated ?? Enumerable.Empty<Warehouse.Data.ObjectsContainer<long, string, string, int, double, double>>())
        {
            // Ledger rows whose account code does not parse as an integer after trimming are
            // dropped silently and never appear in Unmapped.
            if (!int.TryParse(row.Value2?.Trim(), out var code)) continue;
            booksByCode.TryGetValue(code, out var acum);
            // Several rows with the same code accumulate; the label kept is the last one seen for
            // that code.
            booksByCode[code] = acum + row.Value6;
            booksLabel[code] = row.Value3 ?? string.Empty;
        }

        // ---- Presupuestos: anual y acumulado al mes.
        var annualByCode = PlanByCode(planAnnual);
        var toDateByCode = PlanByCode(planToDate);

        // ---- Acumular cuerpo (Plus/Minus) por fila sobre el conjunto de códigos (cada cuenta suma a su fila). ----
        var mapped = new HashSet<int>();
        var calc = new Dictionary<int, (double Plan, double PlanToDate, double Actual)>();
        // Detail rows are all computed before any subtotal, so a subtotal never reads an entry row
        // that is still missing.
        foreach (var ln in FinancialPerformanceTemplate.Lines)
        {
            if (ln.Kind != FpKind.Detail) continue;
            double pa = 0, pt = 0, actual = 0;
            foreach (var kv in booksByCode)
            {
                if (!InRanges(kv.Key, ln.Ranges)) continue;
                // The sign is applied to the actual amount only; budget amounts below are added
                // unsigned and take their sign later, in the subtotals.
                actual += ln.Sign > 0 ? kv.Value : -kv.Value;
                // Any account inside a detail row's ranges counts as mapped, even when its balance
                // nets to zero in that row.
                mapped.Add(kv.Key);
            }
            foreach (var kv in annualByCode) if (InRanges(kv.Key, ln.Ranges)) pa += kv.Value;
            foreach (var kv in toDateByCode) if (InRanges(kv.Key, ln.Ranges)) pt += kv.Value;
            calc[ln.Fila] = (Math.Round(pa, 2), Math.Round(pt, 2), Math.Round(actual, 2));
        }

        // ---- Subtotales en orden de la plantilla: cada subtotal es la suma de sus partes, cada una con su signo, así que las restas van en cascada; un subtotal usado como parte cuenta como positivo. ----
        foreach (var ln in FinancialPerformanceTemplate.Lines)
        {
            if (ln.Kind != FpKind.Subtotal) continue;
            double sumPlan = 0, sumToDate = 0, sumActual = 0;
            foreach (var parte in ln.Parts ?? Array.Empty<int>())
            {
                // A part that has not been computed yet, or that does not exist, adds nothing and
                // raises no error.
                if (!calc.TryGetValue(parte, out var c)) continue;
                // Example: ventas 1000, devoluciones 50, impuesto 100 gives row 7 = 1000 − 50 −
                // 100 = 850.
                var s = SignOf(parte);   // cada parte (detalle o subtotal) suma con su signo, en cascada
                sumPlan += s * c.Plan;
                sumToDate += s * c.PlanToDate;
                sumActual += s * c.Actual;
            }
            calc[ln.Fila] = (Math.Round(sumPlan, 2), Math.Round(sumToDate, 2), Math.Round(sumActual, 2));
        }

        // ---- Emitir las filas en orden de la plantilla. ----
        foreach (var ln in FinancialPerformanceTemplate.Lines)
        {
            // Every template row is emitted; a row with nothing computed gets zeros from the
            // default tuple.
            calc.TryGetValue(ln.Fila, out var c);
            performance.Rows.Add(new FinancialPerformanceRow
            {
                Fila = ln.Fila,
                Label = ln.Label,
                Kind = ln.Kind == FpKind.Subtotal ? "subtotal" : "detail",
                Menos = ln.Kind == FpKind.Detail && ln.Sign < 0,
                PlanAnnual = c.Plan,
                PlanToDate = c.PlanToDate,
                Actual = c.Actual,
            });
        }

        // ---- Cuentas con saldo que ninguna fila recoge. ----
        foreach (var kv in booksByCode)
        {
            if (mapped.Contains(kv.Key)) continue;
            // Balances within half a cent of zero are treated as empty and not reported.
            if (Math.Abs(kv.Value) <= 0.005) continue;
            performance.Unmapped.Add($"{kv.Key} {(booksLabel.TryGetValue(kv.Key, out var l) ? l : string.Empty)}");
        }
        performance.Unmapped.Sort(string.CompareOrdinal);
        return performance;
    }

    // Signo de una fila: el Sign de una fila de entrada (±1); un subtotal cuenta como +1.
    private static int SignOf(int fila)
    {
        // Linear search through the template on each call; a row number that is not in the
        // template counts as +1.
        foreach (var ln in FinancialPerformanceTemplate.Lines)
            if (ln.Fila == fila) return ln.Kind == FpKind.Detail ? ln.Sign : 1;
        return 1;
    }

    /// <summary>Suma el presupuesto por código de cuenta; los códigos no numéricos se descartan.</summary>
    private static Dictionary<int, double> PlanByCode(IEnumerable<Warehouse.Data.ObjectsContainer<string, int, double>> plan)
    {
        var dict = new Dictionary<int, double>();
        foreach (var row in plan ?? Enumerable.Empty<Warehouse.Data.ObjectsContainer<string, int, double>>())
        {
            if (!int.TryParse(row.Value1?.Trim(), out var code)) continue;
            dict.TryGetValue(code, out var acum);
            dict[code] = acum + row.Value3;
        }
        return dict;
    }

    /// <summary>
    /// A null range list matches no code, which is the case for subtotal rows.
    /// </summary>
    private static bool InRanges(int code, (int From, int To)[] ranges)
    {
        if (ranges is null) return false;
        foreach (var r in ranges) if (code >= r.From && code <= r.To) return true;
        return false;
    }

    /// <summary>Relación del mes <paramref name="month"/> del <paramref name="year"/>, con el acumulado desde el 1/1 hasta el fin del mes.</summary>
    public static FinancialPerformance ForMonth(int year, int month)
    {
        // The period is the month; acum marks the start of the year-to-date accumulation passed to
        // the provider.
        var from = new DateTime(year, month, 1);
        var to = from.AddMonths(1).AddSeconds(-1);
        var acum = new DateTime(year, 1, 1);
        var prov = BusinessDomain.DataAccessProvider;
        return Build(
            prov.GetIncomeStatement(from, to, acum),
            prov.GetAnnualBudgetByAccount(year),
            prov.GetBudgetByAccountThroughMonth(year, month));
    }
}
