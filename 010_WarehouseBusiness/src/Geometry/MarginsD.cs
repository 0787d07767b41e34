namespace Warehouse.Business.Geometry
{
	/// <summary>The four margins around a content area, in device or layout units.</summary>
	public struct MarginsD
	{
		public double Left { get; set; }
		public double Right { get; set; }
		public double Top { get; set; }
		public double Bottom { get; set; }

		public double Horizontal => Left + Right;
		public double Vertical => Top + Bottom;

		public MarginsD (double left, double right, double top, double bottom)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
		}
	}
}
