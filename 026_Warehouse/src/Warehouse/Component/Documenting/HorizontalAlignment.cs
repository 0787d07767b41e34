namespace Warehouse.Component.Documenting
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Centre = Center,
		Right,
		Justified
	}
}
