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

		public static RectangleD Union (RectangleD a, RectangleD b)
		{
			double x = Math.Min (a.X, b.X);
			double y = Math.Min (a.Y, b.Y);
			return new RectangleD (x, y, Math.Max (a.Right, b.Right) - x, Math.Max (a.Bottom, b.Bottom) - y);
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
