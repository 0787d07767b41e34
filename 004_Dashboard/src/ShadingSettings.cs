/*
 * Holds three shading values, each changed only through a setter that does nothing when the value
 * is the same and otherwise checks the range before it stores the value and calls Invalidate on
 * the chart.
 */
using System;

/// <summary>
/// Shading parameters for a bar chart; every accepted change asks the owning chart to redraw
/// through Invalidate.
/// </summary>
sealed class ShadingSettings
{
    private readonly BarChartView chart;
    private float tilt;
    /// <summary>
    /// Defaults are tilt 0, angle −0.3 and intensity 1, all within their setters' ranges.
    /// </summary>
    private float angle = -0.3f;
    private float intensity = 1f;

    internal ShadingSettings(BarChartView owner)
    {
        chart = owner;
    }

    public float GetIntensity()
    {
        return intensity;
    }

    public void SetIntensity(float value)
    {
        // An equal value returns early, so setting the same value twice causes no redraw;
        // intensity must lie in 0..1 and angle and tilt in −1..1, and otherwise the stored value
        // is unchanged and the exception propagates.
        if (intensity != value)
        {
            if (value < 0f || value > 1f)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.afs(-1829558384), value, ResourceStrings.afs(-1829558287));
            }
            intensity = value;
            chart.Invalidate();
        }
    }

    public float GetAngle()
    {
        return angle;
    }

    public void SetAngle(float value)
    {
        if (angle != value)
        {
            if (value < -1f || value > 1f)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.afs(-1829558469), value, ResourceStrings.afs(-1829558512));
            }
            angle = value;
            chart.Invalidate();
        }
    }

    public float GetTilt()
    {
        return tilt;
    }

    public void SetTilt(float value)
    {
        if (tilt != value)
        {
            if (value < -1f || value > 1f)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.afs(-1829558443), value, ResourceStrings.afs(-1829559113));
            }
            tilt = value;
            chart.Invalidate();
        }
    }
}
