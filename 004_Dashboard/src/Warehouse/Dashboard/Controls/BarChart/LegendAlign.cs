namespace Warehouse.Dashboard.Controls.BarChart
{
    /// <summary>
    /// Where the bar chart's legend stands beside its plot.
    /// </summary>
    public enum LegendAlign { Right }
}
