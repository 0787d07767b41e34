using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Accounting;

public class IncomeStatementRow
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>Monto del período, con signo positivo.</summary>
    public double Period { get; set; }
    /// <summary>Monto acumulado del año, con signo positivo.</summary>
    public double Accumulated { get; set; }
}

/// <summary>
/// Resultados Generales: por cada cuenta de Ingresos o Gastos, el monto del período, el acumulado del
/// año y sus subtotales, con el resultado del período y el acumulado.
///
/// Los ingresos se toman con su signo; los gastos con el signo invertido, para que cada uno salga positivo.
/// </summary>
public class IncomeStatement
{
    // Tipos de cuenta: 4 = Ingresos, 5 = Gastos.
    private const int IncomeType = 4;
    /// <summary>
    /// Account types other than 4 and 5 are ignored by Build.
    /// </summary>
    private const int ExpenseType = 5;

    public List<IncomeStatementRow> Income { get; } = new List<IncomeStatementRow>();
    public List<IncomeStatementRow> Expenses { get; } = new List<IncomeStatementRow>();

    public double SubtotalIncomePeriod { get; private set; }
    public double SubtotalIncomeAccumulated { get; private set; }
    public double SubtotalExpensePeriod { get; private set; }
    public double SubtotalExpenseAccumulated { get; private set; }

    /// <summary>
    /// Each subtotal is rounded first and then the difference is rounded again, so 1000.004 −
    /// 200.001 gives 1000.00 − 200.00 = 800.00.
    /// </summary>
    public double ResultPeriod => Math.Round(SubtotalIncomePeriod - SubtotalExpensePeriod, 2);
    public double ResultAccumulated => Math.Round(SubtotalIncomeAccumulated - SubtotalExpenseAccumulated, 2);

    public static IncomeStatement Build(IEnumerable<ObjectsContainer<long, string, string, int, double, double>> rows)
    {
        var statement = new IncomeStatement();
        // Value2 = code, Value3 = name, Value4 = account type, Value5 = period amount, Value6 =
        // accumulated amount. A null sequence gives an empty statement with zero totals.
        foreach (var row in rows ?? Enumerable.Empty<ObjectsContainer<long, string, string, int, double, double>>())
        {
            if (row.Value4 == IncomeType)
            {
                statement.Income.Add(new IncomeStatementRow
                {
                    Code = row.Value2 ?? string.Empty,
                    Name = row.Value3 ?? string.Empty,
                    Period = row.Value5,
                    Accumulated = row.Value6,
                });
                statement.SubtotalIncomePeriod += row.Value5;
                statement.SubtotalIncomeAccumulated += row.Value6;
            }
            else if (row.Value4 == ExpenseType)
            {
                // Expense balances come in negative, so they are negated: −350.00 becomes 350.00,
                // and an expense balance stored as positive would show as negative.
                var period = -row.Value5;
                var accumulated = -row.Value6;
                statement.Expenses.Add(new IncomeStatementRow
                {
                    Code = row.Value2 ?? string.Empty,
                    Name = row.Value3 ?? string.Empty,
                    Period = period,
                    Accumulated = accumulated,
                });
                statement.SubtotalExpensePeriod += period;
                statement.SubtotalExpenseAccumulated += accumulated;
            }
        }
        // Subtotals are summed unrounded and rounded once at the end, so they may differ by a cent
        // from the sum of the displayed rows.
        statement.SubtotalIncomePeriod = Math.Round(statement.SubtotalIncomePeriod, 2);
        statement.SubtotalIncomeAccumulated = Math.Round(statement.SubtotalIncomeAccumulated, 2);
        statement.SubtotalExpensePeriod = Math.Round(statement.SubtotalExpensePeriod, 2);
        statement.SubtotalExpenseAccumulated = Math.Round(statement.SubtotalExpenseAccumulated, 2);
        return statement;
    }

    /// <summary>Resultados del mes <paramref name="month"/> del <paramref name="year"/>: período = el mes, acumulado = del inicio del año al fin del mes.</summary>
    public static IncomeStatement ForMonth(int year, int month)
    {
        var from = new DateTime(year, month, 1);
        // Last second of the month, for example March ends on 31 Mar 23:59:59.
        var to = from.AddMonths(1).AddSeconds(-1);
        var acumFrom = new DateTime(year, 1, 1);
        return Build(BusinessDomain.DataAccessProvider.GetIncomeStatement(from, to, acumFrom));
    }
}
