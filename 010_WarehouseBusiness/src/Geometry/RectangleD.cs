using System;
using System.Linq;

namespace Warehouse.Business.Geometry
{
	/// <summary>A rectangle in device or layout units: its top-left corner, width and height.</summary>
	public struct RectangleD
	{
		public static readonly RectangleD Empty = new RectangleD ();

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;
		public bool IsEmpty => Width <= 0 || Height <= 0;
		/// <summary>Taller than it is wide.</summary>
		public bool IsPortrait => Height > Width;

		public PointD Location
		{
			get { return new PointD (X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public SizeD Size
		{
			get { return new SizeD (Width, Height); }
			set { Width = value.Width; Height = value.Height; }
		}

		public RectangleD (double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public RectangleD (PointD location, SizeD size)
			: this (location.X, location.Y, size.Width, size.Height)
		{
		}

		public bool Contains (double x, double y)
		{
			return x >= X && x < X + Width && y >= Y && y < Y + Height;
		}

		public bool Contains (PointD point)
		{
			return Contains (point.X, point.Y);
		}

		/// <summary>Grows the rectangle by <paramref name="dx"/> on the left and on the right and by <paramref name="dy"/> on the top and on the bottom; negative values shrink it.</summary>
		public void Inflate (double dx, double dy)
		{
			X -= dx;
			Y -= dy;
			Width += 2 * dx;
			Height += 2 * dy;
		}

		public void Offset (double dx, double dy)
		{
			X += dx;
			Y += dy;
		}

		public static RectangleD Union (RectangleD a, RectangleD b)
		{
			double x = Math.Min (a.X, b.X);
			double y = Math.Min (a.Y, b.Y);
			return new RectangleD (x, y, Math.Max (a.Right, b.Right) - x, Math.Max (a.Bottom, b.Bottom) - y);
		}

		/// <summary>Grows this rectangle to the smallest one that holds both.</summary>
		public void Union (RectangleD other)
		{
			double right = Math.Max (Right, other.Right);
			double bottom = Math.Max (Bottom, other.Bottom);
			X = Math.Min (X, other.X);
			Y = Math.Min (Y, other.Y);
			Width = right - X;
			Height = bottom - Y;
		}

		public RectangleD CutFromTop (double height)
		{
			var piece = new RectangleD (X, Y, Width, height);
			Y += height;
			Height -= height;
			return piece;
		}

		public RectangleD CutFromBottom (double height)
		{
			Height -= height;
			return new RectangleD (X, Bottom, Width, height);
		}

		public RectangleD CutFromLeft (double width)
		{
			var piece = new RectangleD (X, Y, width, Height);
			X += width;
			Width -= width;
			return piece;
		}

		public RectangleD CutFromRight (double width)
		{
			Width -= width;
			return new RectangleD (Right, Y, width, Height);
		}

		/// <summary>
		/// Moves the top edge up by <paramref name="height"/>, keeping the bottom edge.
		/// </summary>
		public void AddToTop (double height)
		{
			Y -= height;
			Height += height;
		}

		/// <summary>
		/// Moves the right edge right by <paramref name="width"/>, keeping the left edge.
		/// </summary>
		public void AddToRight (double width)
		{
			Width += width;
		}

		/// <summary>
		/// Takes <paramref name="margins"/> off the four edges.
		/// </summary>
		public void Exclude (MarginsD margins)
		{
			X += margins.Left;
			Y += margins.Top;
			Width = Math.Max (0, Width - margins.Left - margins.Right);
			Height = Math.Max (0, Height - margins.Top - margins.Bottom);
		}

		/// <summary>
		/// Splits the width into columns with the spacing between them. Each column gets at least
		/// its minimum; the rest of the width is shared out evenly among the columns, none past
		/// its maximum. Without a minimum and a maximum the columns are equal.
		/// </summary>
		public RectangleD [] SplitHorizontally (int count, double spacing = 0, Func<int, double> minSize = null, Func<int, double> maxSize = null)
		{
			double [] widths = Share (Width - spacing * (count - 1), count, minSize, maxSize);
			var parts = new RectangleD [count];
			double x = X;
			for (int i = 0; i < count; i++) {
				parts [i] = new RectangleD (x, Y, widths [i], Height);
				x += widths [i] + spacing;
			}
			return parts;
		}

		/// <summary>Splits the height into rows, as SplitHorizontally splits the width.</summary>
		public RectangleD [] SplitVertically (int count, double spacing = 0, Func<int, double> minSize = null, Func<int, double> maxSize = null)
		{
			double [] heights = Share (Height - spacing * (count - 1), count, minSize, maxSize);
			var parts = new RectangleD [count];
			double y = Y;
			for (int i = 0; i < count; i++) {
				parts [i] = new RectangleD (X, y, Width, heights [i]);
				y += heights [i] + spacing;
			}
			return parts;
		}

		private static double [] Share (double total, int count, Func<int, double> minSize, Func<int, double> maxSize)
		{
			var sizes = new double [count];
			var max = new double [count];
			for (int i = 0; i < count; i++) {
				sizes [i] = minSize?.Invoke (i) ?? 0;
				max [i] = maxSize?.Invoke (i) ?? double.MaxValue;
			}

			double rest = total - sizes.Sum ();
			var open = Enumerable.Range (0, count).Where (i => sizes [i] < max [i]).ToList ();
			while (rest > 1e-9 && open.Count > 0) {
				double share = rest / open.Count;
				foreach (int i in open.ToList ()) {
					double add = Math.Min (share, max [i] - sizes [i]);
					sizes [i] += add;
					rest -= add;
					if (sizes [i] >= max [i])
						open.Remove (i);
				}
			}
			return sizes;
		}

		public static implicit operator RectangleD (Gdk.Rectangle rectangle) =>
			new RectangleD (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

		public static implicit operator Gdk.Rectangle (RectangleD rectangle) =>
			new Gdk.Rectangle ((int) Math.Round (rectangle.X), (int) Math.Round (rectangle.Y), (int) Math.Round (rectangle.Width), (int) Math.Round (rectangle.Height));

		public static implicit operator Cairo.Rectangle (RectangleD rectangle) =>
			new Cairo.Rectangle (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

		public static bool operator == (RectangleD a, RectangleD b)
		{
			return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		}

		public static bool operator != (RectangleD a, RectangleD b)
		{
			return !(a == b);
		}

		public override bool Equals (object obj)
		{
			return obj is RectangleD other && this == other;
		}

		public override int GetHashCode ()
		{
			return X.GetHashCode () ^ Y.GetHashCode () * 7 ^ Width.GetHashCode () * 31 ^ Height.GetHashCode () * 131;
		}

		public override string ToString ()
		{
			return $"{X}, {Y} {Width} x {Height}";
		}
	}
}
