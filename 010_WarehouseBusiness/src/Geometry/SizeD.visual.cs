namespace Warehouse.Business.Geometry
{
	public partial struct SizeD
	{
		public static bool operator == (SizeD a, SizeD b) => a.Width == b.Width && a.Height == b.Height;

		public static bool operator != (SizeD a, SizeD b) => !(a == b);

		public override bool Equals (object obj) => obj is SizeD other && this == other;

		public override int GetHashCode () => (Width, Height).GetHashCode ();
	}
}
