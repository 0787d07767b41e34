using Warehouse.Business.Geometry;

namespace Warehouse.Component.Printing
{
	public partial class DrawingProviderCairo
	{
		/// <summary>Fills the rectangle in the color: a form's lines.</summary>
		public void FillRectangle (RectangleD rect, ColorD color)
		{
			context.Save ();
			context.SetSourceRGBA (color.R, color.G, color.B, color.A);
			context.Rectangle (rect.X, rect.Y, rect.Width, rect.Height);
			context.Fill ();
			context.Restore ();
		}

		/// <summary>Draws a one-point line around the rectangle: a form's frames.</summary>
		public void DrawRectangle (RectangleD rect, ColorD color)
		{
			context.Save ();
			context.SetSourceRGBA (color.R, color.G, color.B, color.A);
			context.LineWidth = 1;
			context.Rectangle (rect.X + 0.5, rect.Y + 0.5, rect.Width - 1, rect.Height - 1);
			context.Stroke ();
			context.Restore ();
		}

		/// <summary>Draws the picture at the rectangle's corner, scaled, cut at the rectangle's edges: a form's pictures.</summary>
		public void DrawImage (RectangleD rect, Gdk.Pixbuf pixbuf, double scaleX, double scaleY)
		{
			context.Save ();
			context.Rectangle (rect.X, rect.Y, rect.Width, rect.Height);
			context.Clip ();
			context.Translate (rect.X, rect.Y);
			context.Scale (scaleX, scaleY);
			Gdk.CairoHelper.SetSourcePixbuf (context, pixbuf, 0, 0);
			context.Paint ();
			context.Restore ();
		}
	}
}
