/*
 * Lists where a legend can sit, including no legend at all.
 */
namespace Warehouse.Widgets
{
	public enum LegendPosition
	{
		None,
		Left,
		Right,
		Top,
		Bottom
	}
}
