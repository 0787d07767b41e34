namespace Warehouse.Business.Geometry
{
	/// <summary>Where a widget stands in its parent, or which of its sides is shown.</summary>
	public enum WidgetPosition
	{
		None,
		Top,
		Bottom,
		Left,
		Right,
		Content,
		Single
	}
}
