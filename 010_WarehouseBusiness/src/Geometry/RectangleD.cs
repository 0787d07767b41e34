using System;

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

		/// <summary>
		/// Grows the rectangle to also cover <paramref name="other"/>.
		/// </summary>
		public void Union (RectangleD other)
		{
			double x = Math.Min (X, other.X);
			double y = Math.Min (Y, other.Y);
			Width = Math.Max (Right, other.Right) - x;
			Height = Math.Max (Bottom, other.Bottom) - y;
			X = x;
			Y = y;
		}

		/// <summary>
		/// Cuts a strip <paramref name="width"/> wide off the left and returns it; the rectangle keeps
		/// the rest.
		/// </summary>
		public RectangleD CutFromLeft (double width)
		{
			var cut = new RectangleD (X, Y, Math.Min (width, Width), Height);
			X += cut.Width;
			Width -= cut.Width;
			return cut;
		}

		public RectangleD CutFromRight (double width)
		{
			var cut = new RectangleD (Right - Math.Min (width, Width), Y, Math.Min (width, Width), Height);
			Width -= cut.Width;
			return cut;
		}

		public RectangleD CutFromTop (double height)
		{
			var cut = new RectangleD (X, Y, Width, Math.Min (height, Height));
			Y += cut.Height;
			Height -= cut.Height;
			return cut;
		}

		public RectangleD CutFromBottom (double height)
		{
			var cut = new RectangleD (X, Bottom - Math.Min (height, Height), Width, Math.Min (height, Height));
			Height -= cut.Height;
			return cut;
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
		/// Takes <paramref name="margins"/> off the four edges.
		/// </summary>
		public void Exclude (MarginsD margins)
		{
			X += margins.Left;
			Y += margins.Top;
			Width = Math.Max (0, Width - margins.Horizontal);
			Height = Math.Max (0, Height - margins.Vertical);
		}

		/// <summary>
		/// Splits the width into <paramref name="count"/> cells side by side with
		/// <paramref name="spacing"/> between them. Each cell gets at least its
		/// <paramref name="minimum"/>; the width left over is shared evenly among the cells whose
		/// <paramref name="maximum"/> is larger than that, up to their maximum. When the minimums do
		/// not fit, all cells shrink in proportion. Without limits the cells are equal.
		/// </summary>
		public RectangleD [] SplitHorizontally (int count, double spacing = 0, Func<int, double> minimum = null, Func<int, double> maximum = null)
		{
			double [] sizes = Split (count, Width - spacing * Math.Max (0, count - 1), minimum, maximum);
			var cells = new RectangleD [count];
			double x = X;
			for (int i = 0; i < count; i++) {
				cells [i] = new RectangleD (x, Y, sizes [i], Height);
				x += sizes [i] + spacing;
			}
			return cells;
		}

		/// <summary>
		/// Splits the height into <paramref name="count"/> cells one below another, the way
		/// <see cref="SplitHorizontally"/> splits the width.
		/// </summary>
		public RectangleD [] SplitVertically (int count, double spacing = 0, Func<int, double> minimum = null, Func<int, double> maximum = null)
		{
			double [] sizes = Split (count, Height - spacing * Math.Max (0, count - 1), minimum, maximum);
			var cells = new RectangleD [count];
			double y = Y;
			for (int i = 0; i < count; i++) {
				cells [i] = new RectangleD (X, y, Width, sizes [i]);
				y += sizes [i] + spacing;
			}
			return cells;
		}

		private static double [] Split (int count, double available, Func<int, double> minimum, Func<int, double> maximum)
		{
			minimum = minimum ?? (i => 0);
			maximum = maximum ?? (i => double.MaxValue);
			var sizes = new double [count];
			double total = 0;
			for (int i = 0; i < count; i++)
				total += sizes [i] = Math.Max (0, minimum (i));
			double extra = available - total;
			if (extra < 0) {
				double factor = total > 0 && available > 0 ? available / total : 0;
				for (int i = 0; i < count; i++)
					sizes [i] *= factor;
				return sizes;
			}
			while (extra > 0.001) {
				int growing = 0;
				for (int i = 0; i < count; i++)
					if (maximum (i) > sizes [i])
						growing++;
				if (growing == 0)
					break;
				double share = extra / growing;
				for (int i = 0; i < count; i++) {
					double add = Math.Min (share, maximum (i) - sizes [i]);
					if (add <= 0)
						continue;
					sizes [i] += add;
					extra -= add;
				}
			}
			return sizes;
		}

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
