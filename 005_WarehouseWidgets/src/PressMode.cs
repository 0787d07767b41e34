/*
 * Press modes accepted by ILayoutEntity.SetPressMode: panel or button.
 */
namespace Warehouse.Widgets
{
	public enum PressMode
	{
		Panel,
		Button
	}
}
