using System;
using Warehouse.Component;

/// <summary>
/// Colour and point helpers of the bar chart: a colour's hue, saturation and brightness and back,
/// Cairo colours as GDK and System.Drawing show them and back, and a Cairo point as System.Drawing's hit regions take it.
/// </summary>
internal static class ChartColors
{
	public static void GetHsb (this ColorD color, ref double h, ref double s, ref double b)
	{
		double max = Math.Max (color.R, Math.Max (color.G, color.B));
		double min = Math.Min (color.R, Math.Min (color.G, color.B));
		double delta = max - min;
		b = max;
		s = max == 0 ? 0 : delta / max;
		if (delta == 0)
			h = 0;
		else if (max == color.R)
			h = 60 * (((color.G - color.B) / delta + 6) % 6);
		else if (max == color.G)
			h = 60 * ((color.B - color.R) / delta + 2);
		else
			h = 60 * ((color.R - color.G) / delta + 4);
	}

	/// <summary>The colour of hue <paramref name="h"/> (degrees), saturation and brightness (0 to 1).</summary>
	public static Cairo.Color ColorFromHsb (double h, double s, double b)
	{
		double c = b * s;
		double x = c * (1 - Math.Abs (h / 60 % 2 - 1));
		double m = b - c;
		double r = 0, g = 0, bl = 0;
		switch ((int) (h / 60) % 6) {
		case 0: r = c; g = x; break;
		case 1: r = x; g = c; break;
		case 2: g = c; bl = x; break;
		case 3: g = x; bl = c; break;
		case 4: r = x; bl = c; break;
		default: r = c; bl = x; break;
		}
		return new Cairo.Color (r + m, g + m, bl + m);
	}

	public static Gdk.Color ToGDKColor (this Cairo.Color color) => ((ColorD) color).ToGDKColor ();

	public static Gdk.Color ToGDKColor (this System.Drawing.Color color) => new Gdk.Color (color.R, color.G, color.B);

	public static bool Equal (this Cairo.Color color, Cairo.Color other) => (ColorD) color == other;

	public static Cairo.Color ToCairoColor (this System.Drawing.Color color) => new Cairo.Color (color.R / 255.0, color.G / 255.0, color.B / 255.0, color.A / 255.0);

	public static System.Drawing.Color ToSDColor (this Cairo.Color color) =>
		System.Drawing.Color.FromArgb ((int) (color.A * 255), (int) (color.R * 255), (int) (color.G * 255), (int) (color.B * 255));

	public static System.Drawing.PointF ToSDGPoint (this Cairo.PointD point) => new System.Drawing.PointF ((float) point.X, (float) point.Y);
}
