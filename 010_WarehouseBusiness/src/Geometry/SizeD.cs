namespace Warehouse.Business.Geometry
{
	/// <summary>A width and height in device or layout units.</summary>
	public partial struct SizeD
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

		public override string ToString ()
		{
			return $"{Width} x {Height}";
		}

		public static bool operator == (SizeD a, SizeD b) => a.Width == b.Width && a.Height == b.Height;

		public static bool operator != (SizeD a, SizeD b) => !(a == b);

		public override bool Equals (object obj) => obj is SizeD other && this == other;

		public override int GetHashCode () => (Width, Height).GetHashCode ();
	}
}
