using Warehouse.Dashboard.Controls.BarChart;

/// <summary>
/// The settings of the bar chart under the names its report and visualizer use: the direction
/// the bars run, the two rotations and the grouping of the bars.
/// </summary>
internal sealed partial class ChartOptions
{
    public enum BarMode
    {
        Vertical,
        Horizontal
    }

    public void SetMode(BarMode mode)
    {
        SetDistributionType(mode == BarMode.Vertical ? ItemDistributionTypes.Horizontal : ItemDistributionTypes.Vertical);
    }

    public void SetHorizontalRotation(double value) => SetTilt(value);

    public void SetVerticalRotation(double value) => SetSkew(value);

    public void SetItemDistributionType(ItemDistributionTypes value) => SetDistributionType(value);

    public void SetItemGroupType(ItemGroupTypes value) => SetGroupType(value);
}
