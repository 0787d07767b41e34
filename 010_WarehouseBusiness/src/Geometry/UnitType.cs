namespace Warehouse.Business
{
	/// <summary>
	/// The unit page margins and sizes are given in.
	/// </summary>
	public enum UnitType
	{
		Pixel,
		Pixels = Pixel,
		Millimeters,
		/// <summary>The device's own measure (characters or dots).</summary>
		Measure
	}
}
