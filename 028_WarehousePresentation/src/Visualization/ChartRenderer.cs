using Cairo;
using Gdk;
using Pango;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation.Visualization
{
    /// <summary>
    /// The chart types a report visualization can chart.
    /// </summary>
    public enum ChartType
    {
        Bar,
        HorizontalBar,
        Line,
        Pie
    }

    /// <summary>
    /// The ways the values of one category and serie are combined into one value.
    /// </summary>
    public enum ChartAggregation
    {
        Sum,
        /// <summary>
        /// Counts the values instead of adding them. Three values give 3, whatever they are.
        /// </summary>
        Count,
        /// <summary>
        /// The sum divided by the count. For example, 2, 4 and 9 give 5.
        /// </summary>
        Average,
        Minimum,
        Maximum
    }
}
