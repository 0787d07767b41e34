namespace Warehouse.Business.Geometry
{
	/// <summary>The four margins of a page or an area, in <see cref="UnitType"/>.</summary>
	public class MarginsI
	{
		public int Left { get; set; }
		public int Right { get; set; }
		public int Top { get; set; }
		public int Bottom { get; set; }
		public UnitType UnitType { get; set; }

		public int Horizontal => Left + Right;
		public int Vertical => Top + Bottom;

		public MarginsI ()
		{
		}

		public MarginsI (int left, int right, int top, int bottom, UnitType unitType = UnitType.Pixel)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
			UnitType = unitType;
		}
	}
}
