/*
 * Extends the layout entity contract for custom-drawn elements, adding button press and release
 * events, a parent CustomDrawable, a RectangleD allocation, and a draw call into a
 * CustomDrawContext.
 */
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
	public interface ICustomDrawLayoutEntity<T> : ILayoutEntity<T> where T : EntityBase<T>, new()
	{
		event ButtonPressEventHandler Pressed;

		event ButtonReleaseEventHandler Released;

		CustomDrawable ParentLayout { get; set; }

		RectangleD Allocation { get; set; }

		void OnDraw (CustomDrawContext context);
	}
}
