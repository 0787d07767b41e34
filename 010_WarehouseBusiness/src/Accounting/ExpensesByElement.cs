namespace Warehouse.Business.Accounting;

/// <summary>
///   Gastos por Elemento de Gastos: coste del período repartido en 17 filas por código de elemento de gasto,
///   más la fila de total. Cada fila se identifica por un prefijo o un rango de códigos de elemento.
/// </summary>
public sealed class ExpensesByElement
{
    /// <summary>Rangos de cuentas de coste que abarca la relación.</summary>
    public static readonly (int From, int To)[] AccountRanges =
    {
        (300, 305),
        (700, 739),
        (819, 834),
        (865, 868),
        (873, 873),
    };

    /// <summary>
    /// One row of the relation: its row number, label, indentation and the predicate that decides
    /// which element codes fall in it.
    /// </summary>
    private sealed class Def
    {
        public int Fila;
        public string Label;
        public bool Indented;
        public System.Func<string, bool> Match;

        public Def(int fila, string label, bool indented, System.Func<string, bool> match)
        {
            Fila = fila;
            Label = label;
            Indented = indented;
            Match = match;
        }
    }

    /// <summary>
    /// Parent rows match by prefix (for example 50 covers every code starting with 50), child rows
    /// by an ordinal range inside the parent's prefix, so a code can count in both a parent and a
    /// child row. Row 1 matches two prefixes, 11 and 23.
    /// </summary>
    private static readonly Def[] Defs =
    {
        new Def(1,  "Raw materials and materials",                       false, e => Partida(e, "11", "23")),
        new Def(2,  "Fuels and lubricants",                              false, e => Partida(e, "30")),
        new Def(3,  "Energy",                                            false, e => Partida(e, "40")),
        new Def(4,  "Salary",                                            false, e => Partida(e, "50")),
        new Def(5,  "Of which: scale salary",                            true,  e => Between(e, "500001", "500499")),
        new Def(6,  "Additional payments of business improvement",       true,  e => e == "500500"),
        new Def(7,  "Other additional payments",                         true,  e => Between(e, "500501", "500699")),
        new Def(8,  "Payment by results",                                true,  e => Between(e, "500700", "500899")),
        new Def(9,  "Vacation accrual (9.09 %)",                         true,  e => Between(e, "500900", "500999")),
        new Def(10, "Depreciation and amortisation",                     false, e => Partida(e, "70")),
        new Def(11, "Other monetary expenses",                           false, e => Partida(e, "80")),
        new Def(12, "Of which: services purchased between entities",     true,  e => Between(e, "800001", "800199")),
        new Def(13, "Constructive maintenance and repair services",      true,  e => Between(e, "800200", "800299")),
        new Def(14, "Road repair and maintenance",                       true,  e => Between(e, "800600", "800699")),
        new Def(15, "Other current maintenance and repair services",     true,  e => Between(e, "800300", "800399")),
        new Def(16, "Expenses for imported services",                    true,  e => Between(e, "800500", "800599")),
        new Def(17, "Travel allowances",                                 true,  e => Between(e, "800400", "800499")),
    };

    /// <summary>Filas que componen el Total de gastos (las filas hijas caen dentro de las suyas; no se duplican).</summary>
    public static readonly int[] TotalParts = { 1, 2, 3, 4, 10, 11 };

    public int Year { get; set; }
    public int Month { get; set; }
    public System.Collections.Generic.List<ExpensesByElementRow> Rows { get; set; } = new System.Collections.Generic.List<ExpensesByElementRow>();
    /// <summary>Coste de las partidas sin elemento de gasto; va aparte para no contaminar las filas.</summary>
    public double Unclassified { get; set; }

    /// <summary>
    /// True when the code starts with any of the given prefixes, compared ordinally, so "5" never
    /// matches "50".
    /// </summary>
    private static bool Partida(string e, params string[] partidas) =>
        Array.Exists(partidas, p => e.StartsWith(p, StringComparison.Ordinal));

    /// <summary>
    /// Ordinal string comparison, not numeric: with six-digit codes it orders like the numbers, but
    /// a shorter code such as "5005" still sorts between "500001" and "500499".
    /// </summary>
    private static bool Between(string e, string from, string to) =>
        string.CompareOrdinal(e, from) >= 0 && string.CompareOrdinal(e, to) <= 0;

    /// <summary>Construye la relación desde las sumas (cuenta de coste + elemento + CC) del período. El coste es DEBE − HABER del grupo, redondeado a 2 decimales. Los elementos que no casan con ninguna fila se ignoran.</summary>
    public static ExpensesByElement Build(int year, int month, System.Collections.Generic.IEnumerable<Warehouse.Data.ExpenseLineSum> sums)
    {
        var r = new ExpensesByElement { Year = year, Month = month };
        // Codes are trimmed before grouping, so " 500500" and "500500" share one group; a null
        // code becomes the empty key. The cost is rounded per element code before any row sums it.
        var porElemento = (sums ?? System.Linq.Enumerable.Empty<Warehouse.Data.ExpenseLineSum>())
            .GroupBy(s => (s.ElementCode ?? string.Empty).Trim())
            .ToDictionary(g => g.Key, g => System.Math.Round(g.Sum(s => s.Debit - s.Credit), 2));

        foreach (var d in Defs)
        {
            // The empty key is skipped here so unclassified cost never reaches a row even if a
            // predicate would match it.
            var actual = porElemento.Where(kv => kv.Key.Length > 0 && d.Match(kv.Key)).Sum(kv => kv.Value);
            r.Rows.Add(new ExpensesByElementRow { Fila = d.Fila, Label = Translator.GetString(d.Label), Indented = d.Indented, Actual = System.Math.Round(actual, 2) });
        }

        // The total sums only the parent rows in TotalParts; adding the indented rows too would
        // count their cost twice.
        r.Rows.Add(new ExpensesByElementRow
        {
            Fila = 18,
            Label = Translator.GetString("TOTAL EXPENSES BY ELEMENT"),
            Kind = "total",
            Actual = System.Math.Round(r.Rows.Where(x => System.Array.Exists(TotalParts, f => f == x.Fila)).Sum(x => x.Actual), 2),
        });

        // Cost with no element code is kept apart from the rows; it is 0 when there is none.
        r.Unclassified = porElemento.TryGetValue(string.Empty, out var u) ? u : 0;
        return r;
    }

    /// <summary>Gastos del mes <paramref name="month"/> del <paramref name="year"/>: del inicio del año al fin del mes, solo las cuentas de coste.</summary>
    public static ExpensesByElement ForMonth(int year, int month)
    {
        var desde = new System.DateTime(year, 1, 1);
        // Last second of the month, for example year 2024, month 2 gives 29 Feb 23:59:59. The
        // period starts on 1 January, so the amounts are year-to-date, not the month alone.
        var hasta = new System.DateTime(year, month, 1).AddMonths(1).AddSeconds(-1);
        var sums = BusinessDomain.DataAccessProvider.GetExpenseLineSums(desde, hasta, AccountRanges);
        return Build(year, month, sums);
    }

    /// <summary>Análisis extendido: coste agrupado por CENTRO DE COSTO × elemento. Cada tupla es CC + elemento + coste; se omiten los grupos a cero y se ordena por CC y elemento.</summary>
    public static System.Collections.Generic.List<(string CostCenter, string Code, double Cost)> AnalysisRows(System.Collections.Generic.IEnumerable<Warehouse.Data.ExpenseLineSum> sums) =>
        (sums ?? System.Linq.Enumerable.Empty<Warehouse.Data.ExpenseLineSum>())
            .GroupBy(s => (CostCenter: s.CostCenterName ?? string.Empty, Code: (s.ElementCode ?? string.Empty).Trim()))
            .Select(g => (g.Key.CostCenter, g.Key.Code, Cost: System.Math.Round(g.Sum(s => s.Debit - s.Credit), 2)))
            .Where(x => System.Math.Abs(x.Cost) > 1e-7)
            .OrderBy(x => x.CostCenter).ThenBy(x => x.Code)
            .ToList();
}
