using System;

namespace Warehouse.Component
{
    /// <summary>
    /// A colour with red, green, blue and alpha channels from 0 to 1.
    /// </summary>
    public struct ColorD : IEquatable<ColorD>
    {
        public double R;
        public double G;
        public double B;
        public double A;

        public ColorD (double r, double g, double b, double a = 1)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// An opaque colour from a packed value with red in the lowest byte, then green and blue,
        /// the order of Gdk pixels.
        /// </summary>
        public ColorD (uint value)
            : this ((byte) (value & 0xff), (byte) ((value >> 8) & 0xff), (byte) ((value >> 16) & 0xff))
        {
        }

        public ColorD (byte r, byte g, byte b, byte a = 255)
            : this (r / 255.0, g / 255.0, b / 255.0, a / 255.0)
        {
        }

        public double Alpha
        {
            get { return A; }
            set { A = value; }
        }

        /// <summary>
        /// True when the perceived brightness is below the middle, so light text reads on it.
        /// </summary>
        public bool IsDark () => 0.299 * R + 0.587 * G + 0.114 * B < 0.5;

        /// <summary>
        /// The colour with its lightness and saturation multiplied by <paramref name="ratio"/>:
        /// below 1 darker, above 1 lighter. The alpha stays.
        /// </summary>
        /// <summary>
        /// The same colour with alpha <paramref name="alpha"/>.
        /// </summary>
        public ColorD SetAlpha (double alpha) => new ColorD (R, G, B, alpha);

        /// <summary>This colour moved toward <paramref name="other"/> by <paramref name="amount"/> (0 gives this one, 1 the other).</summary>
        public ColorD AlphaBlend (ColorD other, double amount) =>
            new ColorD (R + (other.R - R) * amount, G + (other.G - G) * amount, B + (other.B - B) * amount, A + (other.A - A) * amount);

        public ColorD ColorShade (double ratio)
        {
            double max = Math.Max (R, Math.Max (G, B));
            double min = Math.Min (R, Math.Min (G, B));
            double lightness = (max + min) / 2;
            double delta = max - min;
            double saturation = delta == 0 ? 0 : delta / (1 - Math.Abs (2 * lightness - 1));
            double hue = 0;
            if (delta > 0) {
                if (max == R)
                    hue = ((G - B) / delta + 6) % 6;
                else if (max == G)
                    hue = (B - R) / delta + 2;
                else
                    hue = (R - G) / delta + 4;
            }

            lightness = Clamp (lightness * ratio);
            saturation = Clamp (saturation * ratio);

            double chroma = (1 - Math.Abs (2 * lightness - 1)) * saturation;
            double x = chroma * (1 - Math.Abs (hue % 2 - 1));
            double m = lightness - chroma / 2;
            double r, g, b;
            switch ((int) hue) {
            case 0: r = chroma; g = x; b = 0; break;
            case 1: r = x; g = chroma; b = 0; break;
            case 2: r = 0; g = chroma; b = x; break;
            case 3: r = 0; g = x; b = chroma; break;
            case 4: r = x; g = 0; b = chroma; break;
            default: r = chroma; g = 0; b = x; break;
            }
            return new ColorD (r + m, g + m, b + m, A);
        }

        private static double Clamp (double value) => Math.Max (0, Math.Min (1, value));

        public Gdk.Color ToGDKColor () =>
            new Gdk.Color ((byte) Math.Round (Clamp (R) * 255), (byte) Math.Round (Clamp (G) * 255), (byte) Math.Round (Clamp (B) * 255));

        public Cairo.Color ToCairoColor () => new Cairo.Color (R, G, B, A);

        public static implicit operator Cairo.Color (ColorD color) => color.ToCairoColor ();

        public static implicit operator ColorD (Cairo.Color color) => new ColorD (color.R, color.G, color.B, color.A);

        public bool Equals (ColorD other) => R == other.R && G == other.G && B == other.B && A == other.A;

        public bool Equal (ColorD other) => Equals (other);

        public override bool Equals (object obj) => obj is ColorD other && Equals (other);

        public override int GetHashCode () => (R, G, B, A).GetHashCode ();

        public static bool operator == (ColorD a, ColorD b) => a.Equals (b);

        public static bool operator != (ColorD a, ColorD b) => !a.Equals (b);

        public override string ToString () => $"#{(int) Math.Round (Clamp (R) * 255):X2}{(int) Math.Round (Clamp (G) * 255):X2}{(int) Math.Round (Clamp (B) * 255):X2}";
    }
}
