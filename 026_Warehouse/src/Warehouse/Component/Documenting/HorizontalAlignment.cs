namespace Warehouse.Component.Documenting
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Centre = Center,
		Middle = Center,
		Right,
		Justified
	}
}
