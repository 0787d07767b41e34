/*
 * Enumerates the modes item handling can be in, with None listed first.
 */
namespace Warehouse.TouchScreen
{
	public enum ItemsState
	{
		None,
		Adding,
		CreatingGroup,
		Removing,
		Moving,
		ChangingIcons,
		ChangingColor,
		Editing
	}
}
