/*
 * Holds three float chart-style settings with validated ranges: ratio from 0 to 1 (default 1), and
 * spacing and offset from −1 to 1 (defaults −0.30 and 0). Each setter does nothing when the value
 * is unchanged. Otherwise it throws for a value out of range, stores the new value and asks the
 * owning chart to invalidate its layout.
 */
using System;

sealed class ChartStyle
{
    private ChartContext chart;
    private float offset;
    private float spacing = -0.30f;
    private float ratio = 1.00f;

    internal ChartStyle(ChartContext chart)
    {
        this.chart = chart;
    }

    public float GetRatio()
    {
        return ratio;
    }

    public void SetRatio(float value)
    {
        // The equality test comes first, so setting the current value neither throws nor
        // invalidates the layout.
        if (ratio != value)
        {
            if (value < 0 || value > 1)
            {
                throw new ArgumentOutOfRangeException("XAngle", value, "Value has to be in the range 0 <= n <= 1");
            }

            ratio = value;
            chart.InvalidateLayout(true);
        }
    }

    public float GetSpacing()
    {
        return spacing;
    }

    public void SetSpacing(float value)
    {
        if (spacing != value)
        {
            if (value < -1 || value > 1)
            {
                throw new ArgumentOutOfRangeException("YAngle", value, "Value has to be in range -1 <= n <= 1");
            }

            spacing = value;
            chart.InvalidateLayout(true);
        }
    }

    public float GetOffset()
    {
        return offset;
    }

    public void SetOffset(float value)
    {
        if (offset != value)
        {
            if (value < -1 || value > 1)
            {
                throw new ArgumentOutOfRangeException("YPerspective", value, "Value has to be in range -1 <= n <= 1");
            }

            offset = value;
            chart.InvalidateLayout(true);
        }
    }
}
