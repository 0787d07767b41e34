namespace Warehouse.Business.Geometry
{
	/// <summary>Whole-number margins of a page, in the unit they are given in.</summary>
	public struct MarginsI
	{
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public UnitType UnitType { get; set; }

		public MarginsI (int left, int top, int right, int bottom, UnitType unitType = UnitType.Pixel)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
			UnitType = unitType;
		}
	}

	public struct MarginsD
	{
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public MarginsD (double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}
