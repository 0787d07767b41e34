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
			layout.Ellipsize = wrap || trimming == TextTrimming.None || width <= 0 ? Pango.EllipsizeMode.None : Pango.EllipsizeMode.End;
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
	}
}
