/*
 * Holds the settings for a chart's stroke look: on/off, diameter, thickness, rotation angle, tilt
 * angle, smoothing, callout style and label visibility. Most setters return early when the value
 * is unchanged, validate the input, store it and then notify the owning ChartContext. Size,
 * thickness, angle, tilt and enabled call owner.Reset before their change event. Smoothing and
 * style only call InvalidateLayoutRect, visibility only raises OnLabelsInfoChanged, and
 * SetAuxiliary stores its value without any notification. Derived sizes come from the tilt angle.
 */
using System;

internal sealed partial class StrokeSettings
{
    private readonly ChartContext owner;

    /// <summary>
    /// While this is true, ApplySize ignores its value.
    /// </summary>
    private bool enabled = false;

    private float angle;

    private float auxiliary;

    private float size = 200f;

    private float thickness = 10;

    /// <summary>
    /// The default of PI/6 gives TiltSine 0.5, so the default size of 200 yields a VerticalExtent
    /// of 100.
    /// </summary>
    private double tiltAngle = Math.PI / 6;

    private bool smooth = true;

    private StrokeStyle style = StrokeStyle.ExpandWithFade;

    private bool visible = true;

    internal StrokeSettings(ChartContext owner)
    {
        this.owner = owner;
    }

    public bool IsEnabled()
    {
        return this.enabled;
    }

    public void SetEnabled(bool value)
    {
        if (this.enabled == value)
            return;
        this.enabled = value;
        this.owner.Reset();
        this.owner.OnFrameChanged();
    }

    public float Size()
    {
        return this.size;
    }

    /// <summary>
    /// Public callers can change the size only while the stroke is off; internal code can use
    /// SetSize, which skips this check.
    /// </summary>
    public void ApplySize(float value)
    {
        if (!this.IsEnabled())
        {
            this.SetSize(value);
        }
    }

    internal float GetSize()
    {
        return this.size;
    }

    internal void SetSize(float value)
    {
        if (this.size == value)
            return;
        // Zero is rejected as well as negative values, so the size stays strictly positive.
        if (value <= 0)
            throw new ArgumentOutOfRangeException("prop", value, "Prop should not be negative");
        this.size = value;
        this.owner.Reset();
        this.owner.OnSizeChanged();
    }

    public float Thickness()
    {
        return this.thickness;
    }

    public void SetThickness(float value)
    {
        if (this.thickness == value)
            return;
        // Unlike size, a thickness of zero is accepted.
        if (value < 0)
            throw new ArgumentOutOfRangeException("depth", value, "depth should not be negative");
        this.thickness = value;
        this.owner.Reset();
        this.owner.OnThicknessChanged();
    }

    public float HorizontalThickness()
    {
        // With the defaults, 10 * cos(PI/6) gives about 8.66.
        return (float)(this.Thickness() * Math.Cos(this.TiltAngle()));
    }

    public float Angle()
    {
        return this.angle;
    }

    public void SetAngle(float value)
    {
        if (this.angle == value)
            return;

        //normalize to [0, 2PI)
        this.angle = (float)(value % (2 * Math.PI));
        // The C# % operator keeps the sign of the dividend, so -1 becomes -1 and is then shifted
        // to about 5.28.
        if (this.angle < 0)
            this.angle += (float)(2 * Math.PI);

        this.owner.Reset();
        this.owner.OnAngleChanged();
    }

    public double TiltAngle()
    {
        return this.tiltAngle;
    }

    public void SetTiltAngle(double value)
    {
        if (this.tiltAngle == value)
            return;
        // The tilt must lie in (0, PI/2]. At PI/2, HorizontalThickness is about zero and
        // VerticalExtent equals Size.
        if (value <= 0 || value > Math.PI / 2)
            throw new ArgumentOutOfRangeException("elevation ", value, "elevation should be in range (0,PI/2]");
        this.tiltAngle = value;
        this.owner.Reset();
        this.owner.OnTiltAngleChanged();
    }

    public bool IsSmooth()
    {
        return this.smooth;
    }

    public void SetSmooth(bool value)
    {
        if (this.smooth == value)
            return;
        this.smooth = value;
        this.owner.InvalidateLayoutRect();
        this.owner.OnSmoothChanged();
    }

    public void SetAuxiliary(float value)
    {
        this.auxiliary = value;
    }

    public float Auxiliary()
    {
        return this.auxiliary;
    }

    public StrokeStyle Style()
    {
        return this.style;
    }

    public void SetStyle(StrokeStyle type)
    {
        if (this.style == type)
            return;
        this.style = type;
        this.owner.InvalidateLayoutRect();
        this.owner.OnStyleChanged();
    }

    public bool IsVisible()
    {
        return this.visible;
    }

    public void SetVisible(bool bEnabled)
    {
        if (this.visible == bEnabled)
            return;
        this.visible = bEnabled;
        this.owner.OnLabelsInfoChanged();
    }

    internal float BaseOffset()
    {
        return -0.3f;
    }

    internal float Diameter()
    {
        return this.Size();
    }

    internal float VerticalExtent()
    {
        return this.Size() * this.TiltSine();
    }

    internal float TiltSine()
    {
        return (float)System.Math.Sin(this.TiltAngle());
    }

    /// <summary>When the callout lines and texts of the slices are drawn.</summary>
    public enum StrokeStyle
    {
        None,
        Normal,
        Always,
        FitOnly,
        ExpandWithFade
    }
}
