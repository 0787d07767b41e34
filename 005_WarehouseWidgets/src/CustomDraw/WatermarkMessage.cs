/*
 * Draws one bold line of markup text centered in its allocation at 0.3 alpha, as a faint
 * watermark. Setting Text queues a redraw only when the value changes, and a Foreground change
 * shows on the next draw. OnDraw measures the text, then uses the measured size to place it in the
 * middle.
 */
using Warehouse.Business.Geometry;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
	public class WatermarkMessage : CustomDrawable
	{
		private string text;
		private ColorD? foreground;

		private readonly PangoTextSizeMeasurementCache textCache = new PangoTextSizeMeasurementCache();

		public WatermarkMessage(object parent) : base(parent, true) { }

		public string Text
		{
			get { return text; }
			set
			{
				// Equal strings return early, so assigning the same text again queues no redraw.
				if (text == value) return;

				text = value;
				QueueDrawIdle();
			}
		}

		public ColorD? Foreground
		{
			get { return foreground; }
			// Does not queue a redraw itself.
			set { foreground = value; }
		}

		public override void OnDraw(CustomDrawContext context)
		{
			// A hidden watermark draws nothing.
			if (!Visible) return;

			RectangleD allocation = Allocation;
			var style = new PangoStyle
			{
				Text = text,
				Bold = true
			};

			// Measures against the allocation width less 20. The returned size drives only the
			// centering below.
			SizeI size = textCache.FitExactSizeMarkup(context.Layout, style, (int)(allocation.Width - 20));

			context.Layout.Ellipsize = Pango.EllipsizeMode.None;
			context.Layout.Alignment = Pango.Alignment.Center;
			// Width -1 leaves the layout without a wrap width, so the markup is laid out as one
			// unwrapped block.
			context.Layout.Width = -1;
			context.Layout.SetMarkup(style);

			// Either way the text gets 0.3 alpha. Without a foreground it is black at that alpha.
			if (foreground.HasValue)
				context.SetColor(foreground.Value.SetAlpha(0.3));
			else
				context.SetSourceRGBA(0, 0, 0, 0.3);

			// For example, an allocation at X=0 with Width=300 and a text 100 wide gives x = 0 +
			// (300 - 100) / 2 = 100. The vertical position uses the same formula with the heights.
			context.MoveTo(
				allocation.X + (allocation.Width - size.Width) / 2,
				allocation.Y + (allocation.Height - size.Height) / 2
				);
			context.ShowLayout();
		}
	}
}
