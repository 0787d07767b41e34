using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// A row of the expenses of a period apportioned by element of expense: the annual plan,
    /// the plan to date, and the outturn against them.
    /// </summary>
    public sealed class ExpensesByElementRow
    {
        /// <summary>The row number of the report.</summary>
        public int Fila { get; set; }
        /// <summary>
        /// Label is never null, so the report can print it without checking.
        /// </summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>"title" rows are group headings; "detail" rows carry the figures.</summary>
        public string Kind { get; set; } = "detail";

        public bool Indented { get; set; }

        public double PlanAnnual { get; set; }
        public double PlanToDate { get; set; }
        public double Actual { get; set; }
    }
}
