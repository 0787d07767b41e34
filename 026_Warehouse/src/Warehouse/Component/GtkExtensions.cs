using Warehouse.Business.Geometry;

namespace Warehouse.Component
{
	/// <summary>
	/// Helpers on Gtk# widgets and Gdk types used across the program.
	/// </summary>
	public static class GtkExtensions
	{
		public static RectangleD GetRectangleD (this Gdk.Rectangle rectangle)
		{
			return new RectangleD (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}

		public static RectangleI GetRectangleI (this Gdk.Rectangle rectangle)
		{
			return new RectangleI (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}
	}
}
