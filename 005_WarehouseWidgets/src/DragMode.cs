/*
 * Drag modes accepted by ILayoutEntity.SetDragMode: none, move or resize.
 */
namespace Warehouse.Widgets
{
	public enum DragMode
	{
		None,
		Move,
		Resize
	}
}
