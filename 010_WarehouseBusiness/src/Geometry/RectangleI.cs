using System;

namespace Warehouse.Business.Geometry
{
	/// <summary>A rectangle in whole pixels: its top-left corner, width and height.</summary>
	public struct RectangleI
	{
		public static readonly RectangleI Empty = new RectangleI ();

		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public int Left => X;
		public int Top => Y;
		public int Right => X + Width;
		public int Bottom => Y + Height;
		public bool IsEmpty => Width <= 0 || Height <= 0;

		public PointI Location
		{
			get { return new PointI (X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public SizeI Size
		{
			get { return new SizeI (Width, Height); }
			set { Width = value.Width; Height = value.Height; }
		}

		public RectangleI (int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public RectangleI (PointI location, SizeI size)
			: this (location.X, location.Y, size.Width, size.Height)
		{
		}

		public bool Contains (int x, int y)
		{
			return x >= X && x < X + Width && y >= Y && y < Y + Height;
		}

		/// <summary>Whether the point of a pointer event (in fractions of a pixel) lies in the rectangle.</summary>
		public bool Contains (double x, double y)
		{
			return x >= X && x < X + Width && y >= Y && y < Y + Height;
		}

		public bool Contains (PointI point)
		{
			return Contains (point.X, point.Y);
		}

		/// <summary>Grows the rectangle by <paramref name="dx"/> on the left and on the right and by <paramref name="dy"/> on the top and on the bottom; negative values shrink it.</summary>
		public void Inflate (int dx, int dy)
		{
			X -= dx;
			Y -= dy;
			Width += 2 * dx;
			Height += 2 * dy;
		}

		public void Offset (int dx, int dy)
		{
			X += dx;
			Y += dy;
		}

		/// <summary>Grows this rectangle to the smallest one that holds both.</summary>
		public void Union (RectangleI other)
		{
			this = Union (this, other);
		}

		public static RectangleI Union (RectangleI a, RectangleI b)
		{
			int x = Math.Min (a.X, b.X);
			int y = Math.Min (a.Y, b.Y);
			return new RectangleI (x, y, Math.Max (a.Right, b.Right) - x, Math.Max (a.Bottom, b.Bottom) - y);
		}

		public static bool operator == (RectangleI a, RectangleI b)
		{
			return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		}

		public static bool operator != (RectangleI a, RectangleI b)
		{
			return !(a == b);
		}

		public override bool Equals (object obj)
		{
			return obj is RectangleI other && this == other;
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
