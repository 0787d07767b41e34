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

		public override string ToString ()
		{
			return $"{Width} x {Height}";
		}
	}
}
