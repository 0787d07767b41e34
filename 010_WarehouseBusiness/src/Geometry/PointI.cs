namespace Warehouse.Business.Geometry
{
	/// <summary>A point in whole pixels.</summary>
	public struct PointI
	{
		public int X { get; set; }
		public int Y { get; set; }

		public PointI (int x, int y)
		{
			X = x;
			Y = y;
		}

		public override string ToString ()
		{
			return $"{X}, {Y}";
		}
	}
}
