/// <summary>
/// The members of the pie chart that its settings and panel call under their own names: the
/// redraws a changed setting asks for, and the zoom of the pie and of its legend.
/// </summary>
sealed partial class ChartContext
{
    /// <summary>How much of its room a part of the chart takes, and how high its texts are.</summary>
    internal sealed class AreaSettings
    {
        private float zoom = 1f;
        private float relativeTextHeight;

        public float GetZoom() => zoom;

        public void SetZoom(float value) => zoom = value;

        public float GetRelativeTextHeight() => relativeTextHeight;

        public void SetRelativeTextHeight(float value) => relativeTextHeight = value;
    }

    private readonly AreaSettings pieArea = new AreaSettings();
    private readonly AreaSettings legend = new AreaSettings();

    internal AreaSettings GetPieArea() => pieArea;

    internal AreaSettings GetLegend() => legend;

    /// <summary>The slices are built again at the next expose.</summary>
    internal void Reset() => RequestRedraw();

    /// <summary>The slices are laid out again at the next expose.</summary>
    internal void InvalidateLayoutRect() => InvalidateLayout(true);

    internal void OnFrameChanged() => OnLayoutChanged();

    internal void OnSizeChanged() => OnLayoutChanged();

    internal void OnThicknessChanged() => OnLayoutChanged();

    internal void OnAngleChanged() => OnLayoutChanged();

    internal void OnTiltAngleChanged() => OnLayoutChanged();

    internal void OnSmoothChanged() => OnLayoutChanged();

    internal void OnStyleChanged() => OnLayoutChanged();

    internal void OnLabelsInfoChanged() => OnLayoutChanged();
}
