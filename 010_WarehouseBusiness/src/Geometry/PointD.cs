namespace Warehouse.Business.Geometry
{
	/// <summary>A point in device or layout units.</summary>
	public struct PointD
	{
		public double X { get; set; }
		public double Y { get; set; }

		public PointD (double x, double y)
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
