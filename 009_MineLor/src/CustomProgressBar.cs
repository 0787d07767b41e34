/*
 * Draws a custom rounded progress bar with Cairo directly onto its parent's window, because the
 * widget has no window of its own. Setting Fraction or a new size allocation queues a redraw, and
 * every expose event repaints the whole bar from the current fraction and allocation.
 */
using Gtk;
using Gdk;
using Warehouse.Business.Geometry;
using Warehouse.Component;

namespace MineLor
{
	class CustomProgressBar : Widget
	{
		Cairo.Context cairoContext; // Context used for drawing
		double fraction; // A value between 0 and 1 indicating the progress

		public double Fraction
		{
			get { return fraction; }
			set
			{
				fraction = value;
				// Each change repaints the bar at once; the value is used as given, without
				// clamping.
				QueueDraw();
			}
		}

		public CustomProgressBar()
		{
			// NoWindow makes the widget paint on its parent's surface, so OnRealized has to borrow
			// that window.
			this.WidgetFlags |= WidgetFlags.NoWindow;
		}

		protected override void OnRealized()
		{
			base.OnRealized();
			// A widget without its own window must still have GdkWindow set, so it takes the
			// parent's.
			this.GdkWindow = ParentWindow;
		}

		protected override void OnSizeAllocated(Rectangle clientArea)
		{
			base.OnSizeAllocated(clientArea);
			QueueDraw();
		}

		protected override bool OnExposeEvent(EventExpose ev)
		{
			base.OnExposeEvent(ev);
			// Prepare the context
			cairoContext = CairoHelper.Create(ev.Window);
			RectangleD rectangle = Allocation.GetRectangleD();
			// Moving every edge in by half a pixel puts the 1-pixel strokes on pixel centres, so
			// they render sharp and not blurred over two pixels.
			rectangle.Inflate(-0.5, -0.5);
			RectangleD innerRectangle = rectangle;
			innerRectangle.Inflate(-0.5, 0);
			// Draw the main rectangle
			cairoContext.SetSourceRGB(0.1450980392156863, 0.1450980392156863, 0.1450980392156863);
			cairoContext.RoundedRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, 3, CairoCorners.All);
			cairoContext.Fill();
			cairoContext.LineWidth = 1;
			// Draw the progress rectangle
			int init_pos = (int)(innerRectangle.Width * fraction);
			if (init_pos > 0)
			{
				// The gradient runs only across the filled part, so its stops at 70%, 80% and 90%
				// stay at the same relative place as the bar grows, and Cairo's default padding
				// repeats the end colours outside them.
				using (var gradientLine = new Cairo.LinearGradient(innerRectangle.X, innerRectangle.Y, innerRectangle.X + init_pos, innerRectangle.Y))
				{
					gradientLine.AddColorStop(0.7, new Cairo.Color(0, 0.8352941176470589, 0.29411764705882354));
					gradientLine.AddColorStop(0.8, new Cairo.Color(0.5372549019607843, 0.9764705882352941, 0.6901960784313725));
					gradientLine.AddColorStop(0.9, new Cairo.Color(0, 0.8352941176470589, 0.29411764705882354));

					cairoContext.SetSource(gradientLine);
				}
				cairoContext.RoundedRectangle(innerRectangle.X, innerRectangle.Y, init_pos, innerRectangle.Height, 3, CairoCorners.All);
				// FillPreserve keeps the path, so the outline below is stroked on exactly the
				// filled shape.
				cairoContext.FillPreserve();
				cairoContext.SetSourceRGB(0.03529411764705882, 0.6627450980392157, 0.2549019607843137);
				cairoContext.Stroke();
			}
			// Draw the border
			cairoContext.SetSourceRGB(0.2549019607843137, 0.2549019607843137, 0.2549019607843137);
			// The border is drawn last so it sits on top of the fill.
			cairoContext.RoundedRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, 3, CairoCorners.All);
			cairoContext.Stroke();
			cairoContext.DisposeAll();
			return true;
		}
	}
}
