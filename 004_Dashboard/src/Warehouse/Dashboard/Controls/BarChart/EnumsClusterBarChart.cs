/*
 * Defines how bar chart items are laid out (horizontally or vertically) and how they are grouped.
 */
namespace Warehouse.Dashboard.Controls.BarChart
{
    public enum ItemDistributionTypes { Horizontal, Vertical }

    public enum ItemGroupTypes { Cluster, ZCluster, Stack, RelativeStack }
}
