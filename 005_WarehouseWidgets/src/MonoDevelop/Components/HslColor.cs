using System;

namespace MonoDevelop.Components
{
    /// <summary>
    /// A colour as hue, saturation and lightness, each from 0 to 1, converted to and from Gdk and
    /// Cairo colours so a theme colour can be made lighter or darker.
    /// </summary>
    public struct HslColor
    {
        public double H;
        public double S;
        public double L;

        public HslColor (double r, double g, double b)
        {
            double max = Math.Max (r, Math.Max (g, b));
            double min = Math.Min (r, Math.Min (g, b));
            L = (max + min) / 2;
            H = S = 0;
            double delta = max - min;
            if (delta <= 0)
                return;
            S = L < 0.5 ? delta / (max + min) : delta / (2 - max - min);
            if (max == r)
                H = (g - b) / delta + (g < b ? 6 : 0);
            else if (max == g)
                H = (b - r) / delta + 2;
            else
                H = (r - g) / delta + 4;
            H /= 6;
        }

        public void ToRgb (out double r, out double g, out double b)
        {
            if (S == 0) {
                r = g = b = L;
                return;
            }
            double q = L < 0.5 ? L * (1 + S) : L + S - L * S;
            double p = 2 * L - q;
            r = Channel (p, q, H + 1.0 / 3);
            g = Channel (p, q, H);
            b = Channel (p, q, H - 1.0 / 3);
        }

        private static double Channel (double p, double q, double t)
        {
            if (t < 0)
                t += 1;
            if (t > 1)
                t -= 1;
            if (t < 1.0 / 6)
                return p + (q - p) * 6 * t;
            if (t < 0.5)
                return q;
            if (t < 2.0 / 3)
                return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }

        public static explicit operator HslColor (Gdk.Color color) =>
            new HslColor (color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);

        public static implicit operator Gdk.Color (HslColor color)
        {
            color.ToRgb (out double r, out double g, out double b);
            return new Gdk.Color { Red = (ushort) Math.Round (r * 65535), Green = (ushort) Math.Round (g * 65535), Blue = (ushort) Math.Round (b * 65535) };
        }

        public static implicit operator Cairo.Color (HslColor color)
        {
            color.ToRgb (out double r, out double g, out double b);
            return new Cairo.Color (r, g, b);
        }
    }
}
