namespace Warehouse.Business.Geometry
{
	/// <summary>A width and height in whole pixels.</summary>
	public struct SizeI
	{
		public static readonly SizeI Empty = new SizeI ();

		public int Width { get; set; }
		public int Height { get; set; }

		public bool IsEmpty => Width == 0 && Height == 0;

		public SizeI (int width, int height)
		{
			Width = width;
			Height = height;
		}

		public static bool operator == (SizeI a, SizeI b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (SizeI a, SizeI b) => !(a == b);
		public override bool Equals (object obj) => obj is SizeI other && this == other;
		public override int GetHashCode () => Width * 397 ^ Height;

		public override string ToString ()
		{
			return $"{Width} x {Height}";
		}
	}
}
