namespace Warehouse.Business.Geometry
{
	public struct SizeD
	{
		public double Width { get; set; }
		public double Height { get; set; }

		public SizeD (double width, double height)
		{
			Width = width;
			Height = height;
		}

		public override string ToString () => $"{Width} x {Height}";
	}

	public struct SizeI : IEquatable<SizeI>
	{
		public static readonly SizeI Empty = new SizeI ();

		public int Width { get; set; }
		public int Height { get; set; }

		public SizeI (int width, int height)
		{
			Width = width;
			Height = height;
		}

		public bool Equals (SizeI other) => Width == other.Width && Height == other.Height;
		public override bool Equals (object obj) => obj is SizeI other && Equals (other);
		public override int GetHashCode () => Width * 397 ^ Height;
		public static bool operator == (SizeI left, SizeI right) => left.Equals (right);
		public static bool operator != (SizeI left, SizeI right) => !left.Equals (right);
		public override string ToString () => $"{Width} x {Height}";
	}
}
