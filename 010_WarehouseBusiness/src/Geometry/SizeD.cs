namespace Warehouse.Business.Geometry
{
	/// <summary>A width and height in device or layout units.</summary>
	public struct SizeD
	{
		public static readonly SizeD Empty = new SizeD ();

		public double Width { get; set; }
		public double Height { get; set; }

		public bool IsEmpty => Width == 0 && Height == 0;

		public SizeD (double width, double height)
		{
			Width = width;
			Height = height;
		}

		public static bool operator == (SizeD a, SizeD b)
		{
			return a.Width == b.Width && a.Height == b.Height;
		}

		public static bool operator != (SizeD a, SizeD b)
		{
			return !(a == b);
		}

		public override bool Equals (object obj)
		{
			return obj is SizeD other && this == other;
		}

		public override int GetHashCode ()
		{
			return Width.GetHashCode () * 31 ^ Height.GetHashCode ();
		}

		public override string ToString ()
		{
			return $"{Width} x {Height}";
		}
	}
}
