/*
 * Enumerates location modes; unlike ItemsState it adds Reserving, Rotating and Resizing, without
 * icon or color changes.
 */
namespace Warehouse.TouchScreen
{
	public enum LocationsState
	{
		None,
		Reserving,
		Adding,
		CreatingGroup,
		Removing,
		Rotating,
		Moving,
		Resizing,
		Editing
	}
}
