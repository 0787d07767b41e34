using Cairo;

namespace Warehouse.Component
{
	/// <summary>
	/// Pango text on Cairo contexts.
	/// </summary>
	public static class PangoCairoHelper
	{
		public static Pango.Layout CreateLayout (Context context)
		{
			return Pango.CairoHelper.CreateLayout (context);
		}

		/// <summary>A layout on <paramref name="context"/> in the font of <paramref name="widget"/>.</summary>
		public static Pango.Layout CreateLayout (this Gtk.Widget widget, Context context)
		{
			Pango.Layout layout = CreateLayout (context);
			layout.FontDescription = widget.Style.FontDescription;
			return layout;
		}

		/// <summary>
		/// Draws <paramref name="layout"/> with its top-left corner at the current point.
		/// </summary>
		public static void ShowLayout (Context context, Pango.Layout layout)
		{
			Pango.CairoHelper.ShowLayout (context, layout);
		}
	}
}
