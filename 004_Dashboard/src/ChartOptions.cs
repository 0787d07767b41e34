using System;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Dashboard.Controls.BarChart;
using Warehouse.Data;

/// <summary>
/// The bar chart settings
/// </summary>
internal sealed partial class ChartOptions
{
    private readonly BarChartView _barChartControl;
    private bool _autoChartSize;
    private SizeD _chartSize;
    private ItemGroupTypes _itemGroupType;
    private ItemDistributionTypes _itemDistributionType;
    /// <summary>
    /// Width and spacing both start at 1, and both rotations start at Radian.Angle30, which is
    /// inside the accepted range.
    /// </summary>
    private float _barWidth = 1f;
    private float _barSpace = 1f;
    private double _barRotateRadian = Radian.Angle30;
    private double _barShadowRotateRadian = Radian.Angle30;
    private bool _showLegend = true;
    private LegendAlign _legendAlign = LegendAlign.Right;
    private bool _showItemValue = true;
    private ColorD _itemValueFontColor = Colors.LightGray;
    private int _itemValueDecimalLength = 5;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartOptions"/> class.
    /// </summary>
    /// <param name="barChartControl">The bar chart control that contains this settings object.</param>
    internal ChartOptions(BarChartView barChartControl)
    {
        // Every setter that reports a change calls into this view, so it has to be set before any
        // setter is used.
        _barChartControl = barChartControl;
    }

    /// <summary>
    /// Gets a value indicating whether the chart size is adjusted automatically.
    /// </summary>
    /// <returns>
    /// <see langword="true" /> if the chart size is adjusted automatically; otherwise, <see langword="false" />.
    /// </returns>
    public bool IsAnimated()
    {
        return _autoChartSize;
    }

    /// <summary>
    /// Sets whether the chart size is adjusted automatically.
    /// </summary>
    /// <param name="autoChartSize">Whether the chart size is adjusted automatically.</param>
    /// <seealso cref="IsAnimated"/>
    public void SetAnimated(bool autoChartSize)
    {
        if (_autoChartSize == autoChartSize)
        {
            return;
        }

        // The field is set before the view is notified, so SettingsChanged and RenderChart see the
        // new value.
        _autoChartSize = autoChartSize;
        _barChartControl.SettingsChanged();
        // Renders at once, where the width, spacing and rotation setters queue their renders.
        _barChartControl.RenderChart();
    }

    /// <summary>
    /// Gets the chart size.
    /// </summary>
    /// <returns>The chart size.</returns>
    public SizeD GetSize()
    {
        return _chartSize;
    }

    /// <summary>
    /// Sets the chart size, unless the chart size is adjusted automatically.
    /// </summary>
    /// <param name="chartSize">The chart size.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The width or the height of <paramref name="chartSize"/> is less than or equal to 0.</exception>
    /// <seealso cref="GetSize"/>
    public void ApplySize(SizeD chartSize)
    {
        // When the size is automatic the call returns without storing anything and without
        // throwing, even for a non-positive size.
        if (!IsAnimated())
        {
            SetSize(chartSize);
        }
    }

    internal SizeD GetSizeValue()
    {
        return _chartSize;
    }

    /// <summary>
    /// Sets the size whether or not sizing is automatic, unlike ApplySize.
    /// </summary>
    internal void SetSize(SizeD chartSize)
    {
        // Calling with the stored size returns before anything else, so the view is not marked
        // changed and its pixbuf size request is not redone.
        if (_chartSize == chartSize)
        {
            return;
        }

        // The no-change check above runs first, so passing the size already stored returns without
        // validation; only a new size has to have a positive width and height.
        if (chartSize.Width <= 0 || chartSize.Height <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chartSize), chartSize, $"{nameof(chartSize)}.{nameof(chartSize.Width)} or {nameof(chartSize)}.{nameof(chartSize.Height)} should more than 0.");
        }

        _chartSize = chartSize;
        _barChartControl.SettingsChanged();
        // A new size changes the requested pixel size of the view, so this step adjusts the size
        // request instead of queueing a render.
        _barChartControl.AdjustPixbufSizeRequest();
    }

    /// <summary>
    /// Gets the width of the bars in this bar chart.
    /// </summary>
    /// <returns>The width of the bars in this bar chart.</returns>
    public float GetSpacing()
    {
        return _barWidth;
    }

    /// <summary>
    /// Sets the width of the bars in this bar chart.
    /// </summary>
    /// <param name="barWidth">The width of the bars in this bar chart.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="barWidth"/> less than 0</exception>
    public void SetSpacing(float barWidth)
    {
        // Exact float comparison: any difference, however small, counts as a change.
        if (_barWidth == barWidth)
        {
            return;
        }

        // Zero is accepted; only negative widths throw.
        if (barWidth < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(barWidth), barWidth, $"{nameof(barWidth)} cannot be less than 0.");
        }

        _barWidth = barWidth;
        _barChartControl.SettingsChanged();
        _barChartControl.RenderChartQueued();
    }

    /// <summary>
    /// Gets the space ratio between two item distribution boxes.
    /// </summary>
    /// <returns>The space between two item distribution boxes.</returns>
    public float GetPadding()
    {
        return _barSpace;
    }

    /// <summary>
    /// Sets the space ratio between two item distribution boxes.
    /// </summary>
    /// <param name="barSpace">The space between two item distribution boxes.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="barSpace"/> less than 0</exception>
    public void SetPadding(float barSpace)
    {
        if (_barSpace == barSpace)
        {
            return;
        }

        // Zero is accepted, so adjacent distribution boxes may have no space between them.
        if (barSpace < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(barSpace), barSpace, $"{nameof(barSpace)} cannot be less than 0.");
        }

        _barSpace = barSpace;
        _barChartControl.SettingsChanged();
        _barChartControl.RenderChartQueued();
    }

    /// <summary>
    /// Gets the radian of the rotation of each bar in this bar chart. See Remarks.
    /// </summary>
    /// <returns>The radian of the rotation of each bar in this bar chart.</returns>
    /// <remarks>Value should be in the range of -<see cref="Radian.Angle90"/> to <see cref="Radian.Angle90"/>.</remarks>
    public double GetTilt()
    {
        return _barRotateRadian;
    }

    /// <summary>
    /// Sets the radian of the rotation of each bar in this bar chart.
    /// </summary>
    /// <param name="barRotateRadian">The radian of the rotation of each bar in this bar chart.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="barRotateRadian"/> out of
    /// range <c>-<see cref="Radian.Angle90"/> ~ <see cref="Radian.Angle90"/></c></exception>
    public void SetTilt(double barRotateRadian)
    {
        // Compared with Number.IsEqualTo rather than ==, so a value that differs from the stored
        // one only within its tolerance returns before the range check and before any re-render.
        if (Number.IsEqualTo(_barRotateRadian, barRotateRadian))
        {
            return;
        }

        // Both ends are inclusive: exactly -Radian.Angle90 and Radian.Angle90 are accepted.
        if (barRotateRadian < -Radian.Angle90 || Radian.Angle90 < barRotateRadian)
        {
            throw new ArgumentOutOfRangeException(nameof(barRotateRadian), barRotateRadian, $"{nameof(barRotateRadian)} out of range.");
        }

        _barRotateRadian = barRotateRadian;
        _barChartControl.SettingsChanged();
        // A rotation change queues only a rotation render, not a full chart render.
        _barChartControl.RenderRotationQueued();
    }

    /// <summary>
    /// Gets the radian of the rotation of the shadow of each bar in this bar chart. See Remarks.
    /// </summary>
    /// <returns>The radian of the rotation of the shadow of each bar in this bar chart.</returns>
    /// <remarks>Value should be in the range of -<see cref="Radian.Angle90"/> to <see cref="Radian.Angle90"/>.</remarks>
    public double GetSkew()
    {
        return _barShadowRotateRadian;
    }

    /// <summary>
    /// Sets the radian of the rotation of the shadow of each bar in this bar chart.
    /// </summary>
    /// <param name="barShadowRotateRadian">The radian of the rotation of the shadow of each bar in this bar chart.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="barShadowRotateRadian"/> out of
    /// range <c>-<see cref="Radian.Angle90"/> ~ <see cref="Radian.Angle90"/></c></exception>
    public void SetSkew(double barShadowRotateRadian)
    {
        if (Number.IsEqualTo(_barShadowRotateRadian, barShadowRotateRadian))
        {
            return;
        }

        // Same inclusive range and order as SetTilt: the stored value is compared first, then the
        // range is checked.
        if (barShadowRotateRadian < -Radian.Angle90 || Radian.Angle90 < barShadowRotateRadian)
        {
            throw new ArgumentOutOfRangeException(nameof(barShadowRotateRadian), barShadowRotateRadian,
                $"{nameof(barShadowRotateRadian)} out of range.");
        }

        _barShadowRotateRadian = barShadowRotateRadian;
        _barChartControl.SettingsChanged();
        _barChartControl.RenderRotationQueued();
    }

    /// <summary>
    /// Gets a valuen indicating whether show the legend.
    /// </summary>
    /// <returns><see langword="true" /> if show the legend; otherwise, <see langword="false" />.</returns>
    public bool GetShowLabels()
    {
        return _showLegend;
    }

    /// <summary>
    /// Shows or hides the legend.
    /// </summary>
    /// <param name="showLegend">Show or hide the legend.</param>
    public void SetShowLabels(bool showLegend)
    {
        if (_showLegend == showLegend)
        {
            return;
        }

        _showLegend = showLegend;
        // The view is resized first, so the legend is redrawn after the layout has been updated
        // for its new visibility.
        _barChartControl.PerformResize();
        _barChartControl.RedrawLegend();
    }

    /// <summary>
    /// Gets the legend align.
    /// </summary>
    /// <returns>The legend align.</returns>
    public LegendAlign GetMode()
    {
        return _legendAlign;
    }

    /// <summary>
    /// Sets the legend align.
    /// </summary>
    /// <param name="legendAlign">The legend align.</param>
    public void SetMode(LegendAlign legendAlign)
    {
        if (_legendAlign == legendAlign)
        {
            return;
        }

        _legendAlign = legendAlign;
        // Resized first, as in SetShowLabels, before the legend is realigned.
        _barChartControl.PerformResize();
        _barChartControl.RealignLegend();
    }

    /// <summary>
    /// Gets the item group type.
    /// </summary>
    /// <returns>The item group type.</returns>
    public ItemGroupTypes GetGroupType()
    {
        return _itemGroupType;
    }

    /// <summary>
    /// Sets the item group type.
    /// </summary>
    /// <param name="itemGroupType">The item group type.</param>
    public void SetGroupType(ItemGroupTypes itemGroupType)
    {
        if (_itemGroupType == itemGroupType)
        {
            return;
        }

        _itemGroupType = itemGroupType;
        // Only marks the settings as changed; no render is started or queued here.
        _barChartControl.SettingsChanged();
    }

    /// <summary>
    /// Gets the type of the item distribution.
    /// </summary>
    /// <returns>The type of the item distribution.</returns>
    public ItemDistributionTypes GetDistributionType()
    {
        return _itemDistributionType;
    }

    /// <summary>
    /// Sets the type of the item distribution.
    /// </summary>
    /// <param name="itemDistributionType">Type of the item distribution.</param>
    public void SetDistributionType(ItemDistributionTypes itemDistributionType)
    {
        if (_itemDistributionType == itemDistributionType)
        {
            return;
        }

        _itemDistributionType = itemDistributionType;
        // Like SetGroupType, this only marks the settings as changed.
        _barChartControl.SettingsChanged();
    }

    /// <summary>
    /// Gets a valuen indicating whether show the item value.
    /// </summary>
    /// <returns><see langword="true" /> if show the item value; otherwise, <see langword="false" />.</returns>
    public bool GetShowGrid()
    {
        return _showItemValue;
    }

    /// <summary>
    /// Shows or hides the item value.
    /// </summary>
    /// <param name="showItemValue">Show or hide the item value.</param>
    public void SetShowGrid(bool showItemValue)
    {
        if (_showItemValue == showItemValue)
        {
            return;
        }

        _showItemValue = showItemValue;
        // Only queues a grid draw; SettingsChanged is not called for this setting.
        _barChartControl.QueueGridDraw();
    }

    /// <summary>
    /// Gets the item value font color.
    /// </summary>
    /// <returns>The item value font color.</returns>
    public ColorD GetHighlightColor()
    {
        return _itemValueFontColor;
    }

    /// <summary>
    /// Sets the item value font color.
    /// </summary>
    /// <param name="itemValueFontColor">The item value font color.</param>
    public void SetHighlightColor(ColorD itemValueFontColor)
    {
        // Stored with no equality check and no call to the view, so nothing is redrawn by this
        // call.
        _itemValueFontColor = itemValueFontColor;
    }

    /// <summary>
    /// Gets the item value decimal length.
    /// </summary>
    /// <returns>The item value decimal length.</returns>
    public int GetMaxItems()
    {
        return _itemValueDecimalLength;
    }

    /// <summary>
    /// Sets the item value decimal length.
    /// </summary>
    /// <param name="itemValueDecimalLength">The item value decimal length.</param>
    public void SetMaxItems(int itemValueDecimalLength)
    {
        // Stored as given, with no range check and no call to the view.
        _itemValueDecimalLength = itemValueDecimalLength;
    }

    internal float GetDefaultOffset()
    {
        return -0.3f;
    }

    // The settings of the bar chart under the names its report and visualizer use: the direction
    // the bars run, the two rotations and the grouping of the bars.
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
