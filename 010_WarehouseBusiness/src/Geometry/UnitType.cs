namespace Warehouse.Business.Geometry
{
	/// <summary>The unit of a length such as a margin.</summary>
	public enum UnitType
	{
		Pixel,
		Pixels = Pixel,
		Millimeters,
		Measure
	}
}
