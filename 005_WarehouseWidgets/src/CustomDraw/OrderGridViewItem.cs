/*
 * Draws one grid cell: a rounded rectangle filled with a background color and the order number
 * centered in it. The integer font size picks a fixed Pango style, used both for measuring the
 * smallest cell size and for drawing the number. Highlight starts a 1500 ms fade. Each color
 * getter blends from the highlight color back to the theme color by the time left. OnDraw keeps
 * queuing redraws until that time runs out.
 */
using System;
using System.Globalization;

using Pango;

using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;


namespace Warehouse.Widgets.CustomDraw {
	public class OrderGridViewItem : CustomDrawableContainer {

		private static readonly PangoTextSizeMeasurementCache
									measurementCache = new PangoTextSizeMeasurementCache();

		private readonly PangoTextSizeMeasurementCache measurementCacheInstance;

		private ColorD? highlightBgColor;
		private ColorD? highlightFgColor;
		private DateTime? highlightDate;

		private readonly long orderNumber;

		private int fontSize;

		//! Constructor
		//!
		//! \param parent Gtk Widget object that contains this object
		//! \param orderNumber A number this object stands for
		//! \param fontSize Initial font size
		public OrderGridViewItem(
					object parent,
					long orderNumber,
					int fontSize)
				: base(parent, null, null) {

			this.orderNumber = orderNumber;
			this.fontSize = fontSize;

			measurementCacheInstance = new PangoTextSizeMeasurementCache();

		}

		public long OrderNumber => orderNumber;

		//! Font size of the content
		public int FontSize {
			get => fontSize;
			set => fontSize = value;
		}

		//! True, when this item is highlighted
		public bool IsHighlighted => highlightDate != null;

		Themes.OrderGridTheme theme = Themes.OrderGridTheme.Default;

		//! Theme to use
		public Themes.OrderGridTheme Theme {
			get => theme;
			set {
				if (theme == null) { throw new ArgumentNullException(nameof(value)); }
				theme = value;
			}
		}

		/// <summary>
		/// Each listed size maps to an exact pixel size, and all but 1 are bold. Any other value,
		/// such as 0 or 5, falls to the default of 35 bold.
		/// </summary>
		private static PangoStyle prepareStyle(int fontSize) {
			switch (fontSize) {
				case 1: return new PangoStyle {
					ExactSize = 15,
				};
				case 2: return new PangoStyle {
					ExactSize = 20,
					Bold = true,
				};
				case 3: return new PangoStyle {
					ExactSize = 25,
					Bold = true,
				};
				case 4: return new PangoStyle {
					ExactSize = 30,
					Bold = true,
				};
				case 6: return new PangoStyle {
					ExactSize = 40,
					Bold = true,
				};
				case 7: return new PangoStyle {
					ExactSize = 45,
					Bold = true,
				};
				case 8: return new PangoStyle {
					ExactSize = 50,
					Bold = true,
				};
				case 9: return new PangoStyle {
					ExactSize = 55,
					Bold = true,
				};
				case 10: return new PangoStyle {
					ExactSize = 60,
					Bold = true,
				};
				default: return new PangoStyle {
					ExactSize = 35,
					Bold = true,
				};
			} ;
		}

		/// <summary>
		/// Measures a single "0" in the style for the given font size, through the shared static
		/// measurement object rather than an item's own.
		/// </summary>
		internal static SizeI GetMinimumSize(
					Pango.Layout canvas,
					int fontSize) {

			var mkup = prepareStyle(fontSize).GetMarkup("0");
			var metrics = measurementCache.MeasureMarkup(canvas, mkup);

			// Doubling leaves room around the text. For example, a 20×30 digit gives a minimum
			// cell of 40×60.
			metrics.Height *= 2;
			metrics.Width *= 2;

			return metrics;
		}

		//! Renders this item
		public override void OnDraw(CustomDrawContext context) {

			var allocation = this.Allocation;

			var x1 = allocation.X;
			var y1 = allocation.Y;

			var width = allocation.Width;
			var height = allocation.Height;

			context.SetColor(GetBackgroundColor());
			context.RoundedRectangle(x1, y1, width, height, theme.ItemBorderRadius);
			context.Fill();

			var xCenter = width / 2;
			var yCenter = height / 2;
			// With a negative width or height the background call still runs, but no text is laid
			// out or shown.
			if (xCenter < 0 || yCenter < 0) { return; } // render nothing

			context.Layout.Alignment = Alignment.Left;

			context.SetColor(GetForegroundColor());

			var metrics = measurementCacheInstance.MeasureMarkup(
						context.Layout,
						(string)prepareStyle(fontSize).SetText(
										orderNumber.ToString(CultureInfo.InvariantCulture),
										true));

			// Centers the measured text. For example, width 100 and text width 40 put the text at
			// x1 + 30.
			context.MoveTo(
						x1 + (width - metrics.Width) / 2,
						y1 + (height - metrics.Height) / 2);

			context.ShowLayout();

			// Keeps redrawing while a highlight is active so the fade animates. Once
			// GetBackgroundColor clears an expired date, the redraws stop.
			if (highlightDate != null) {
				this.QueueDrawIdle();
			}

		}

		private ColorD GetBackgroundColor() {

			var now = DateTime.Now;
			// An expired highlight is cleared here and again in GetForegroundColor. OnDraw calls
			// this getter first, so the clearing normally happens here.
			if (highlightDate != null && highlightDate.Value <= now) {
				highlightDate = null;
			}

			if (highlightDate == null || highlightBgColor == null) {
				return theme.ItemBgColor;
			}

			// The weight runs from 1 at the start to 0 at expiry. With 750 ms left it is 0.5, an
			// even mix of the two colors, and alpha is always 1.
			var weight = (highlightDate.Value - now).TotalMilliseconds / 1500;
			var baseColor = theme.ItemBgColor;
			var highlightColor = highlightBgColor.Value;
			return new ColorD(
						highlightColor.R * weight + baseColor.R * (1 - weight),
						highlightColor.G * weight + baseColor.G * (1 - weight),
						highlightColor.B * weight + baseColor.B * (1 - weight),
						1);
		}

		private ColorD GetForegroundColor() {

			var now = DateTime.Now;
			if (highlightDate != null && highlightDate.Value <= now) {
				highlightDate = null;
			}

			if (highlightDate == null || highlightFgColor == null) {
				return theme.ItemFgColor;
			}

			var weight = (highlightDate.Value - now).TotalMilliseconds / 1500;
			var baseColor = theme.ItemFgColor;
			var highlightColor = highlightFgColor.Value;
			return new ColorD(
						highlightColor.R * weight + baseColor.R * (1 - weight),
						highlightColor.G * weight + baseColor.G * (1 - weight),
						highlightColor.B * weight + baseColor.B * (1 - weight),
						1);
		}

		/// <summary>
		/// Passing false returns without changing anything, so it does not cancel a fade already
		/// running. Calling it again restarts the full 1500 ms fade with the theme's current
		/// highlight colors.
		/// </summary>
		public OrderGridViewItem Highlight(bool value) {

			if (!value) { return this; }

			highlightBgColor = theme.ItemBgHighlightColor;
			highlightFgColor = theme.ItemFgHighlightColor;
			highlightDate = DateTime.Now.AddMilliseconds(1500);

			this.QueueDrawIdle();
			return this;
		}

	}

}
