/*
 * Draws a custom horizontal progress bar for the splash screen. It has no window of its own and
 * paints straight onto its parent's window. Each change of Fraction, and each resize, queues a
 * redraw. The expose handler paints the dark track, then the filled part scaled by Fraction, then
 * the border over both.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Cairo;
using Gtk;
using Action = System.Action;
using Color = Cairo.Color;

namespace MineLor
{
	class CustomProgressBar : Widget
	{
		/// <summary>
		/// Created anew on every expose event and released at the end of that event.
		/// </summary>
		private Cairo.Context cairoContext;
		
		double fraction;
		public double Fraction {
			get { return fraction; }
			// The value is not clamped, so a value above 1 draws a fill wider than the track.
			set {
				fraction = value;
				this.QueueDraw ();
			}
		}
		public CustomProgressBar ()
		{
			WidgetFlags |= WidgetFlags.NoWindow;
		}

		protected override void OnRealized()
		{
			base.OnRealized ();
			// With NoWindow set, the widget paints on the parent's window, so Allocation is in
			// that window's coordinates.
			GdkWindow = ParentWindow;
		}

		protected override void OnSizeAllocated (Gdk.Rectangle allocation)
		{
			base.OnSizeAllocated (allocation);
			this.QueueDraw ();
		}

		protected override bool OnExposeEvent (Gdk.EventExpose evnt)
		{
			base.OnExposeEvent (evnt);
			cairoContext = Gdk.CairoHelper.Create (evnt.Window);

			RectangleD borderRect = Allocation.GetRectangleD ();
			// Shrinking by half a pixel puts 1-pixel strokes on pixel centres. For example, a
			// width of 100 becomes 99, and the inner width becomes 98.
			borderRect.Inflate (-0.5, -0.5);
			RectangleD borderRectInner = borderRect;
			borderRectInner.Inflate (-0.5, 0);

			cairoContext.SetSourceRGB (0.1450980392156863, 0.1450980392156863, 0.1450980392156863);
			cairoContext.RoundedRectangle (borderRect.X, borderRect.Y, borderRect.Width, borderRect.Height, 3, CairoCorners.All);
			cairoContext.Fill ();
			cairoContext.LineWidth = 1;
			// The width is cut to a whole number, so 98 × 0.5 gives 49. A zero or negative result
			// skips the fill.
			int fillBarWidth = (int)(borderRectInner.Width * fraction);
			if (fillBarWidth > 0) {
				
				// The gradient spans only the filled width, so its stops at 0.7 to 0.9 put a light
				// band near the fill's leading edge.
				using(var pattern = new Cairo.LinearGradient(borderRectInner.X, borderRectInner.Y,
				                                             borderRectInner.X + fillBarWidth, borderRectInner.Y)) {
					pattern.AddColorStop(0.7, new Color(0, 0.8352941176470589, 0.29411764705882354));
					pattern.AddColorStop(0.8, new Color(0.5372549019607843,0.9764705882352941,0.6901960784313725));
					pattern.AddColorStop(0.9, new Color(0, 0.8352941176470589, 0.29411764705882354));
					cairoContext.SetSource(pattern);
				}
				cairoContext.RoundedRectangle (borderRectInner.X, borderRectInner.Y, fillBarWidth, borderRectInner.Height, 3, CairoCorners.All);
				cairoContext.FillPreserve ();
				cairoContext.SetSourceRGB (0.03529411764705882, 0.6627450980392157, 0.2549019607843137);
				cairoContext.Stroke ();
			}
			
			// The border is stroked last so that it stays visible over the fill's edges.
			cairoContext.SetSourceRGB (0.2549019607843137, 0.2549019607843137, 0.2549019607843137);
			cairoContext.RoundedRectangle (borderRect.X, borderRect.Y, borderRect.Width, borderRect.Height, 3, CairoCorners.All);
			cairoContext.Stroke ();
				
			cairoContext.DisposeAll ();

			return true;
		}
	}
}
