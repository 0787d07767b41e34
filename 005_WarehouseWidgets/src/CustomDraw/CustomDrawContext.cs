using System;
using Cairo;
using Gdk;
using Warehouse.Business.Geometry;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// What every CustomDrawable draws with: a Cairo context and a Pango layout on it, with the
	/// drawing calls the elements use. Coordinates are those of the widget's allocation.
	/// </summary>
	public class CustomDrawContext : IDisposable
	{
		public Context Context { get; }
		public Pango.Layout Layout { get; }

		public CustomDrawContext (Context context, Pango.Layout layout)
		{
			Context = context;
			Layout = layout;
		}

		public double LineWidth
		{
			get { return Context.LineWidth; }
			set { Context.LineWidth = value; }
		}

		public void SetColor (ColorD color)
		{
			Context.SetSourceRGBA (color.R, color.G, color.B, color.A);
		}

		public void SetSourceRGB (double r, double g, double b)
		{
			Context.SetSourceRGB (r, g, b);
		}

		public void SetSourceRGBA (double r, double g, double b, double a)
		{
			Context.SetSourceRGBA (r, g, b, a);
		}

		public void SetSourcePixbuf (Pixbuf pixbuf, double x, double y)
		{
			Gdk.CairoHelper.SetSourcePixbuf (Context, pixbuf, x, y);
		}

		public void MoveTo (double x, double y)
		{
			Context.MoveTo (x, y);
		}

		public void LineTo (double x, double y)
		{
			Context.LineTo (x, y);
		}

		public void Rectangle (double x, double y, double width, double height)
		{
			Context.Rectangle (x, y, width, height);
		}

		public void Rectangle (RectangleD rectangle)
		{
			Context.Rectangle (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}

		public void RoundedRectangle (double x, double y, double width, double height, double radius, CairoCorners corners = CairoCorners.All, bool topBottomFallsThrough = false)
		{
			Context.RoundedRectangle (x, y, width, height, radius, corners, topBottomFallsThrough);
		}

		public void RoundedRectangle (RectangleD rectangle, double radius, CairoCorners corners = CairoCorners.All, bool topBottomFallsThrough = false)
		{
			Context.RoundedRectangle (rectangle, radius, corners, topBottomFallsThrough);
		}

		public void Fill ()
		{
			Context.Fill ();
		}

		public void FillPreserve ()
		{
			Context.FillPreserve ();
		}

		public void Stroke ()
		{
			Context.Stroke ();
		}

		public void Paint ()
		{
			Context.Paint ();
		}

		public void Clip ()
		{
			Context.Clip ();
		}

		public void ResetClip ()
		{
			Context.ResetClip ();
		}

		/// <summary>
		/// Draws the layout with its top-left corner at the current point.
		/// </summary>
		public void ShowLayout ()
		{
			PangoCairoHelper.ShowLayout (Context, Layout);
		}

		/// <summary>
		/// Releases the Cairo context and its surface; the layout belongs to the widget.
		/// </summary>
		public void Dispose ()
		{
			Context.DisposeAll ();
		}
	}
}
