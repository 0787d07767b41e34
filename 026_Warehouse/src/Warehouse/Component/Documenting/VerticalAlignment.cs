namespace Warehouse.Component.Documenting
{
	public enum VerticalAlignment
	{
		Top,
		Center,
		Middle = Center,
		Bottom
	}
}
