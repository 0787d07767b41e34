/*
 * Defines the fixed row layout of the cost-and-result breakdown, rows 1 to 40. Each line is either
 * a detail row that gathers account codes in its ranges with a sign of +1 or -1, or a subtotal
 * that adds other rows. FinancialPerformance.Build walks Lines three times in list order: first
 * every detail row, then every subtotal, then emitting all rows. Because subtotals are computed in
 * list order and a missing part is skipped, a subtotal must come after any subtotal it uses, as
 * row 11 does with row 7.
 */
namespace Warehouse.Business.Accounting;

/// <summary>Línea del desglose: de entrada (suma sus cuentas con su signo ±) o calculada como suma de otras filas.</summary>
public sealed class FpLineDef
{
    /// <summary>
    /// Row number; Parts, the Fila constants and SignOf all find rows by this value, not by list
    /// position.
    /// </summary>
    public int Fila;
    public string Label;
    public FpKind Kind;
    /// <summary>
    /// +1 adds the account balances, -1 negates them. Subtotals get 0, and SignOf counts a subtotal
    /// used as a part as +1.
    /// </summary>
    public int Sign;
    /// <summary>
    /// Inclusive account-code ranges; null for subtotals, and InRanges returns false on null. A
    /// code inside ranges of two detail rows is added to both.
    /// </summary>
    public (int From, int To)[] Ranges;
    /// <summary>
    /// Row numbers a subtotal adds, each weighted by that row's own sign.
    /// </summary>
    public int[] Parts;

    public FpLineDef(int fila, string label, FpKind kind, int sign = 0, (int From, int To)[] ranges = null, int[] parts = null)
    {
        Fila = fila;
        Label = label;
        Kind = kind;
        Sign = sign;
        Ranges = ranges;
        Parts = parts;
    }
}

/// <summary>
/// Plantilla del desglose del Cálculo de costos y resultados antes del impuesto, filas 1…40:
/// las filas de entrada llevan signo ± y rangos de cuentas; un subtotal es la suma de sus partes.
/// </summary>
public static class FinancialPerformanceTemplate
{
    /// <summary>Filas de subtotal: 7 ventas netas, 11 utilidad bruta, 13 utilidad neta en ventas, 17 utilidad en operaciones, 40 utilidad antes del impuesto.</summary>
    public const int FilaVentasNetas      = 7;
    public const int FilaUtilidadBruta    = 11;
    public const int FilaUtilidadNetaVentas = 13;
    public const int FilaUtilidadOperaciones = 17;
    /// <summary>
    /// FinancialPerformance.ResultActual reads the Actual of the row with this number.
    /// </summary>
    public const int FilaUtilidadAntesImpuesto = 40;

    private static (int, int)[] R(params (int From, int To)[] r) => r;
    private static int[] P(params int[] f) => f;
    /// <summary>
    /// Expands an inclusive range, so P(1, 6) gives 1,2,3,4,5,6. Any call with exactly two ints
    /// binds here rather than to the params overload. P(11, 12) still yields 11,12, but a two-row
    /// list such as P(7, 10) would become 7,8,9,10.
    /// </summary>
    private static int[] P(int from, int to) { var l = new List<int>(); for (var i = from; i <= to; i++) l.Add(i); return l.ToArray(); }
    /// <summary>
    /// Concatenates the arrays. Row 40 uses it to get 17 followed by 18…39, which is 23 parts.
    /// </summary>
    private static int[] Join(int[] a, int[] b) { var l = new List<int>(a); l.AddRange(b); return l.ToArray(); }

    /// <summary>
    /// The ranges become FpLineDef.Ranges as given. An empty list matches no code, so the row stays
    /// at zero.
    /// </summary>
    private static FpLineDef Plus(int fila, string label, params (int, int)[] ranges) => new(fila, label, FpKind.Detail, +1, ranges);
    private static FpLineDef Minus(int fila, string label, params (int, int)[] ranges) => new(fila, label, FpKind.Detail, -1, ranges);
    /// <summary>
    /// Subtotals carry sign 0 and no ranges, so the detail pass skips them.
    /// </summary>
    private static FpLineDef Sub(int fila, string label, int[] parts) => new(fila, label, FpKind.Subtotal, 0, null, parts);

    /// <summary>
    /// List order is the output order of the report and the order in which subtotals are computed.
    /// </summary>
    public static readonly IReadOnlyList<FpLineDef> Lines = new List<FpLineDef>
    {
        Plus(1,  "Ventas (900-909)", R((900, 909))),
        Plus(2,  "Más: Ventas de Bienes con destino a la Exportación (914)", R((914, 914))),
        Plus(3,  "Ventas por Exportación de Servicios (915)", R((915, 915))),
        Plus(4,  "Subvenciones (916)", R((916, 916))),
        Minus(5,  "Menos: Devoluciones y Rebajas en Ventas (800-804)", R((800, 804))),
        Minus(6,  "Impuesto por las Ventas (805-809)", R((805, 809))),
        Sub  (7,  "Ventas Netas",                                        P(1, 6)),
        Minus(8,  "Menos: Costo de Ventas de la Producción y los Servicios (810-813)", R((810, 813))),
        Minus(9,  "Costo de Ventas de Mercancías (814-817)", R((814, 817))),
        Minus(10, "Costo por Exportación de Servicios (818)", R((818, 818))),
        Sub  (11, "Utilidad o Pérdida Bruta en Ventas",            P(7, 8, 9, 10)),
        Minus(12, "Menos: Gastos de Distribución y Ventas (819-821)", R((819, 821))),
        Sub  (13, "Utilidad o Pérdida Neta en Ventas",             P(11, 12)),
        Minus(14, "Menos: Gastos Generales y de Administración (822-824)", R((822, 824))),
        Minus(15, "Gastos de Operación (826-833)", R((826, 833))),
        Minus(16, "Gastos de Administración del Grupo Empresarial (834)", R((834, 834))),
        Sub  (17, "Utilidad o Pérdida en Operaciones",             P(13, 14, 15, 16)),
        Minus(18, "Menos: Gastos de Proyectos (825)", R((825, 825))),
        Minus(19, "Gastos Financieros (835-838)", R((835, 838))),
        Minus(20, "Gastos por Variación en Tasas de Cambio (839)", R((839, 839))),
        Minus(21, "Financiamiento Entregado al Grupo Empresarial (840)", R((840, 840))),
        Minus(22, "Gastos por Estadía – Importadores (841)", R((841, 841))),
        Minus(23, "Gastos por Estadía – Otras Entidades (843)", R((843, 843))),
        Minus(24, "Gastos por Pérdidas (845-847) y Pérdidas, Mermas y Degradaciones (848)", R((845, 848))),
        Minus(25, "Gastos por Pérdidas – Desastres (849)", R((849, 849))),
        Minus(26, "Gastos por Faltantes de Bienes (850-854)", R((850, 854))),
        Minus(27, "Otros Impuestos, Tasas y Contribuciones (855-864) e IVA no Deducible (868)", R((855, 864), (868, 868))),
        Minus(28, "Otros Gastos (865) y Egresos por Involución (866)", R((865, 866))),
        Minus(29, "Gastos de Eventos (867)", R((867, 867))),
        Minus(30, "Gastos de Recuperación de Desastres (873)", R((873, 873))),
        Plus (31, "Más: Ingresos Financieros (922)", R((922, 922))),
        Plus (32, "Financiamiento Recibido de las Empresas y de las UEB autorizadas (923)", R((923, 923))),
        Plus (33, "Ingreso por Variación de Tasa de Cambio (924)", R((924, 924))),
        Plus (34, "Ingresos por Dividendos Ganados (925)", R((925, 925))),
        Plus (35, "Ingresos por Estadía (navieras y operadores) (926-927)", R((926, 927))),
        Plus (36, "Ingresos por Recobro de Estadía (importadores y otras entidades) (928-929)", R((928, 929))),
        Plus (37, "Ingresos por Sobrantes (930-938) y por Evolución y Nacimientos (939)", R((930, 939))),
        Plus (38, "Otros Ingresos (950-952) y por Minería de Activos Virtuales (949)", R((949, 952))),
        Plus (39, "Ingresos por Donaciones Recibidas (953)", R((953, 953))),
        Sub  (40, "Utilidad o Pérdida antes del Impuesto",         Join(P(17), P(18, 39))),
    };
}
