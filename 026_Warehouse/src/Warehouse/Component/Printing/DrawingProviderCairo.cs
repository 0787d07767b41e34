using System;
using Cairo;
using Warehouse.Business.Geometry;
using Warehouse.Component.Documenting;

namespace Warehouse.Component.Printing
{
	/// <summary>
	/// Measures and draws form text with Pango on a Cairo context. While it lives it is
	/// DocumentHelper.DrawingProvider; disposing it puts back the one before.
	/// </summary>
	public partial class DrawingProviderCairo : IDrawingProvider, IDisposable
	{
		private readonly Context context;
		private readonly Pango.Layout layout;
		private readonly IDrawingProvider previous;

		public DrawingProviderCairo (Context context, Pango.Layout layout)
		{
			this.context = context;
			this.layout = layout;
			previous = DocumentHelper.DrawingProvider;
			DocumentHelper.DrawingProvider = this;
		}

		private void SetText (string text, ObjectFont font, double width, bool wrap, TextTrimming trimming, HorizontalAlignment alignment)
		{
			using (Pango.FontDescription description = font.ToPangoFont ())
				layout.FontDescription = description;
			layout.Width = width > 0 ? (int) (width * Pango.Scale.PangoScale) : -1;
			layout.Wrap = Pango.WrapMode.WordChar;
			layout.Ellipsize = wrap || trimming == TextTrimming.None || width <= 0 ? Pango.EllipsizeMode.None :
				trimming == TextTrimming.EllipsisPath ? Pango.EllipsizeMode.Middle : Pango.EllipsizeMode.End;
			layout.Alignment = alignment == HorizontalAlignment.Center ? Pango.Alignment.Center :
				alignment == HorizontalAlignment.Right ? Pango.Alignment.Right : Pango.Alignment.Left;
			layout.Justify = alignment == HorizontalAlignment.Justified;
			layout.SetText (text ?? string.Empty);
		}

		public SizeD MeasureString (string text, ObjectFont font)
		{
			SetText (text, font, -1, false, TextTrimming.None, HorizontalAlignment.Left);
			layout.GetPixelSize (out int width, out int height);
			return new SizeD (width, height);
		}

		public void DrawString (RectangleD rect, string text, ColorD color, ObjectFont font, TextTrimming trimming, HorizontalAlignment alignment, bool wrap, bool clip)
		{
			context.Save ();
			if (clip) {
				context.Rectangle (rect.X, rect.Y, rect.Width, rect.Height);
				context.Clip ();
			}
			SetText (text, font, rect.Width, wrap, trimming, alignment);
			context.SetSourceRGBA (color.R, color.G, color.B, color.A);
			context.MoveTo (rect.X, rect.Y);
			Pango.CairoHelper.ShowLayout (context, layout);
			context.Restore ();
		}

		public void Dispose ()
		{
			DocumentHelper.DrawingProvider = previous;
		}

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
