namespace Warehouse.Component.Documenting
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		Justified
	}
}
