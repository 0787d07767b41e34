/*
 * Contract for an image resource that paints itself into a given rectangle of a custom draw
 * context.
 */
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
	public interface ICustomDrawImageResource
	{
		void OnDraw (CustomDrawContext context, RectangleD allocation);
	}
}
