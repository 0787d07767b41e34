/*
 * Draws chart data with Cairo and Pango, both in the widget and when exporting to PNG, and tracks
 * which bar, point or slice is under the pointer. OnDrawn and RenderToPng both call the static
 * Render. Render draws an optional legend, then RenderPie or RenderAxes, and last a tooltip for
 * the hovered item. While drawing, every bar, point and slice is added to the shared hits list as
 * a Hit. Pointer motion runs UpdateHover over that list, stores the hovered series and category,
 * and queues a redraw, so the next frame highlights that item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cairo;
using Gdk;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// Draws a <see cref="ChartData"/> as a bar, line or pie chart using Cairo,
	/// with tooltips on hover. The same drawing is used both on screen and for
	/// exporting to an image file.
	/// </summary>
	public class ChartArea : DrawingArea
	{
		/// <summary>
		/// Hit area of one drawn item. For bars and line points, Rect is the box to test and both
		/// angles stay 0. For pie slices, Rect.X and Rect.Y hold the centre, Rect.Width holds the
		/// outer radius, and StartAngle is less than EndAngle. UpdateHover uses that difference to
		/// tell the two kinds apart.
		/// </summary>
		struct Hit
		{
			public Cairo.Rectangle Rect;
			public int Series;
			public int Category;
			public double StartAngle;
			public double EndAngle;
		}

		const double Margin = 14.0;

		/// <summary>
		/// Holds the hit areas of the last frame drawn on screen. OnDrawn clears it and Render
		/// fills it again, so UpdateHover always tests against the geometry that is currently
		/// visible.
		/// </summary>
		readonly List<Hit> hits = new List<Hit>();
		/// <summary>
		/// A value of -1 in hoverSeries or hoverCategory means nothing is hovered. Render shows a
		/// tooltip only when both are in range.
		/// </summary>
		int hoverSeries = -1;
		int hoverCategory = -1;
		/// <summary>
		/// Last pointer position from a motion event, used for hit testing and for placing the
		/// tooltip.
		/// </summary>
		double pointerX;
		double pointerY;

		public ChartData Data { get; set; }
		public ChartVisualizerSettings Settings { get; set; }

		public ChartArea()
		{
			Hexpand = true;
			Vexpand = true;
			// Motion and leave events are not delivered unless these masks are added, and the two
			// handlers below depend on them.
			AddEvents((int)(Gdk.EventMask.PointerMotionMask | Gdk.EventMask.LeaveNotifyMask));

			MotionNotifyEvent += (o, args) =>
			{
				pointerX = args.Event.X;
				pointerY = args.Event.Y;
				UpdateHover();
			};
			LeaveNotifyEvent += (o, args) =>
			{
				// Clears the hover and redraws only if something was highlighted, so leaving an
				// idle chart does not trigger a repaint.
				if (hoverCategory >= 0) {
					hoverCategory = hoverSeries = -1;
					QueueDraw();
				}
			};
		}

		protected override void OnSnapshot(Snapshot snapshot)
		{
			base.OnSnapshot(snapshot);
		}

		protected override bool OnDrawn(Cairo.Context cr)
		{
			// Stale hits are dropped before drawing. When data or settings are missing, or the
			// data is empty, only the white background is painted and the list stays empty, so
			// nothing can be hovered.
			hits.Clear();
			cr.SetSourceRGB(1, 1, 1);
			cr.Paint();
			if (Data != null && Settings != null && !Data.IsEmpty)
				Render(cr, Width, Height, Data, Settings, hits, hoverSeries, hoverCategory, pointerX, pointerY);
			return true;
		}

		/// <summary>Renders the chart into a PNG file at double resolution on a white background.</summary>
		public static void RenderToPng(string file, ChartData data, ChartVisualizerSettings settings, int width, int height)
		{
			// The surface is width by height pixels. After the 2x scale, layout happens in width/2
			// by height/2 units, so an 800x600 file is laid out as a 400x300 chart with every line
			// and glyph twice as sharp.
			using var surface = new ImageSurface(Format.Argb32, width, height);
			using var cr = new Cairo.Context(surface);
			cr.SetSourceRGB(1, 1, 1);
			cr.Paint();
			cr.Scale(2.0, 2.0);
			if (data != null && !data.IsEmpty)
				Render(cr, width / 2.0, height / 2.0, data, settings, new List<Hit>(), -1, -1, -1, -1);
			surface.Flush();
			surface.WriteToPng(file);
		}

		void UpdateHover()
		{
			int newSeries = -1;
			int newCategory = -1;
			// The loop does not stop at the first match, so when hit areas overlap, the one added
			// last wins.
			foreach (var hit in hits) {
				if (hit.EndAngle > hit.StartAngle) { // pie slice
					double dx = pointerX - hit.Rect.X;
					double dy = pointerY - hit.Rect.Y;
					double distance = Math.Sqrt(dx * dx + dy * dy);
					if (distance > hit.Rect.Width)
						continue;
					// Atan2 returns values in (-π, π]. Angles below -π/2 are shifted up by 2π so
					// they fall in the same [-π/2, 3π/2) range RenderPie uses for slices. For
					// example, a pointer up and to the left of the centre gives -3π/4, which
					// becomes 5π/4.
					double angle = Math.Atan2(dy, dx);
					if (angle < -Math.PI / 2)
						angle += 2 * Math.PI;
					if (angle < hit.StartAngle || angle >= hit.EndAngle)
						continue;
				} else if (pointerX < hit.Rect.X || pointerX > hit.Rect.X + hit.Rect.Width
					|| pointerY < hit.Rect.Y || pointerY > hit.Rect.Y + hit.Rect.Height) {
					continue;
				}
				newSeries = hit.Series;
				newCategory = hit.Category;
			}
			// The extra newCategory >= 0 test redraws on every motion while something is hovered,
			// even when the item has not changed, so the tooltip follows the pointer.
			if (newSeries != hoverSeries || newCategory != hoverCategory || newCategory >= 0) {
				hoverSeries = newSeries;
				hoverCategory = newCategory;
				QueueDraw();
			}
		}

		/// <summary>
		/// Ten colours, picked by index modulo the length, so the eleventh series or slice reuses
		/// the first colour.
		/// </summary>
		static readonly (double R, double G, double B)[] Palette = new[] {
			(0.208, 0.518, 0.894), (0.180, 0.761, 0.494), (0.898, 0.647, 0.039), (1.0, 0.471, 0.0),
			(0.878, 0.106, 0.141), (0.569, 0.255, 0.675), (0.596, 0.416, 0.267), (0.200, 0.698, 0.757),
			(0.753, 0.380, 0.796), (0.467, 0.463, 0.482),
		};

		static void Color(Cairo.Context cr, int index, double alpha = 1)
		{
			var color = Palette[index % Palette.Length];
			cr.SetSourceRGBA(color.R, color.G, color.B, alpha);
		}

		static Layout Text(Cairo.Context cr, string text, double size = 9, bool bold = false)
		{
			var layout = PangoCairoHelper.CreateLayout(cr);
			// The size is formatted with the invariant culture so the font string always has a '.'
			// decimal point, for example "Sans Bold 9" or "Sans 8.5". Callers dispose the returned
			// layout.
			layout.FontDescription = ExtraFonts.FromString((bold ? "Sans Bold " : "Sans ") + size.ToString(CultureInfo.InvariantCulture));
			layout.SetText(text ?? string.Empty);
			return layout;
		}

		static void Measure(Layout layout, out double width, out double height)
		{
			layout.GetPixelSize(out int w, out int h);
			width = w;
			height = h;
		}

		static void Draw(Cairo.Context cr, Layout layout, double x, double y)
		{
			cr.MoveTo(x, y);
			PangoCairoHelper.ShowLayout(cr, layout);
		}

		/// <summary>
		/// Rounds range/ticks to 1, 2, 5 or 10 times a power of ten. For range 137 with 5 ticks:
		/// rough is 27.4, magnitude is 10, step is 2.74, which rounds to 2, so the step is 20.
		/// </summary>
		static double NiceStep(double range, int ticks)
		{
			if (range <= 0)
				return 1;
			double rough = range / ticks;
			double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
			double step = rough / magnitude;
			return (step < 1.5 ? 1 : step < 3.5 ? 2 : step < 7.5 ? 5 : 10) * magnitude;
		}

		static void Render(Cairo.Context cr, double width, double height, ChartData data,
			ChartVisualizerSettings settings, List<Hit> hits, int hoverSeries, int hoverCategory, double pointerX, double pointerY)
		{
			// Default dark text colour. The legend and the plotting helpers set their own colours
			// afterwards.
			cr.SetSourceRGB(0.13, 0.13, 0.13);

			double top = Margin;
			// The shared legend appears only for bar and line charts with at least two series. It
			// returns the y where the plot may start, which moves the plot down.
			if (settings.ShowLegend && settings.ChartType != ChartType.Pie && data.Series.Count > 1)
				top = DrawLegend(cr, width, top, data.Series.Select(s => s.Name).ToList());

			if (settings.ChartType == ChartType.Pie)
				RenderPie(cr, width, height, top, data, settings, hits, hoverCategory);
			else
				RenderAxes(cr, width, height, top, data, settings, hits, hoverSeries, hoverCategory);

			// Hover indices come from an earlier frame and are checked against the current data
			// before indexing. The tooltip is drawn last so it sits on top of the chart.
			if (hoverCategory >= 0 && hoverSeries >= 0 && hoverCategory < data.Categories.Length && hoverSeries < data.Series.Count) {
				DrawTooltip(cr, width, height, pointerX, pointerY,
					data.Categories[hoverCategory] + " — " + data.Series[hoverSeries].Name + ": "
					+ ChartData.Format(data.Series[hoverSeries].Values[hoverCategory], data.Series[hoverSeries].Type, settings.Aggregation));
			}
		}

		static double DrawLegend(Cairo.Context cr, double width, double top, IList<string> names)
		{
			double x = Margin;
			double y = top;
			double rowHeight = 0;
			for (int i = 0; i < names.Count; i++) {
				using var layout = Text(cr, names[i]);
				Measure(layout, out double w, out double h);
				// Wraps to a new row when the swatch plus text would pass the right margin. The x
				// > Margin test keeps at least one item on each row, even if it is too wide.
				if (x + 18 + w > width - Margin && x > Margin) {
					x = Margin;
					y += rowHeight + 4;
				}
				Color(cr, i);
				// The 10x10 swatch is centred on the text height. The text starts Margin after the
				// swatch's left edge, leaving a 4-pixel gap.
				cr.Rectangle(x, y + (h - 10) / 2, 10, 10);
				cr.Fill();
				cr.SetSourceRGB(0.13, 0.13, 0.13);
				Draw(cr, layout, x + Margin, y);
				x += Margin + w + 16;
				rowHeight = Math.Max(rowHeight, h);
			}
			// Returns the next free y: the bottom of the last row plus a 10-pixel gap.
			return y + rowHeight + 10;
		}

		static void RenderAxes(Cairo.Context cr, double width, double height, double top, ChartData data,
			ChartVisualizerSettings settings, List<Hit> hits, int hoverSeries, int hoverCategory)
		{
			bool horizontal = settings.ChartType == ChartType.HorizontalBar;
			int categories = data.Categories.Length;
			int seriesCount = data.Series.Count;
			var aggregation = settings.Aggregation;
			double max = data.Series.SelectMany(s => s.Values).DefaultIfEmpty(0).Max();
			double min = data.Series.SelectMany(s => s.Values).DefaultIfEmpty(0).Min();
			// The value range always includes 0 so bars grow from a zero baseline. When all values
			// are equal to 0 the range would be empty, so max becomes 1.
			max = Math.Max(max, 0);
			min = Math.Min(min, 0);
			if (max - min <= 0)
				max = min + 1;
			double step = NiceStep(max - min, 5);
			// Both ends are pushed out to whole steps. For example, values from 0 to 137 with step
			// 20 give an axis from 0 to 140 with 8 ticks.
			max = Math.Ceiling(max / step) * step;
			min = Math.Floor(min / step) * step;

			var ticks = new List<string>();
			// Adding step/2 to the limit makes the last tick survive floating-point drift in v.
			// All tick labels are formatted with the first series' type.
			for (double v = min; v <= max + step / 2; v += step)
				ticks.Add(ChartData.Format(v, data.Series[0].Type, aggregation));
			double tickWidth = 0, tickHeight = 0, categoryWidth = 0;
			foreach (string t in ticks) {
				using var layout = Text(cr, t);
				Measure(layout, out double w, out double h);
				tickWidth = Math.Max(tickWidth, w);
				tickHeight = Math.Max(tickHeight, h);
			}
			foreach (string c in data.Categories) {
				using var layout = Text(cr, c);
				Measure(layout, out double w, out double h);
				categoryWidth = Math.Max(categoryWidth, w);
			}
			double valueWidth = 0, valueHeight = 0;
			if (settings.ShowValues) {
				foreach (var series in data.Series)
					foreach (double v in series.Values) {
						using var layout = Text(cr, ChartData.Format(v, series.Type, aggregation), 8);
						Measure(layout, out double w, out double h);
						valueWidth = Math.Max(valueWidth, w);
						valueHeight = Math.Max(valueHeight, h);
					}
			}

			// Room for value labels is kept to the right of horizontal bars, or above vertical
			// bars and points.
			double right = width - Margin - (horizontal ? valueWidth + 6 : 0);
			if (!horizontal)
				top += valueHeight + 4;
			bool rotateCategories = false;
			double left, bottom;
			if (horizontal) {
				left = Margin + Math.Min(categoryWidth, width * 0.35) + 6;
				bottom = height - Margin - tickHeight - 6;
			} else {
				left = Margin + tickWidth + 6;
				double slot = (right - left) / Math.Max(1, categories);
				// Category labels are drawn at 45° when the widest one does not fit its slot. The
				// space for them is capped at 30% of the height, with 0.75 of that cap reserved
				// below the axis.
				rotateCategories = categoryWidth > slot - 4;
				double axisHeight = rotateCategories ? Math.Min(categoryWidth, height * 0.3) * 0.75 + tickHeight : tickHeight;
				bottom = height - Margin - axisHeight - 6;
			}
			double plotWidth = right - left;
			double plotHeight = bottom - top;

			// Maps a value linearly onto the plot. The vertical case is flipped because y grows
			// downward. For example, with min 0, max 140, bottom 300 and plotHeight 280, the value
			// 70 maps to 160.
			double ValueToPixel(double value) => horizontal
				? left + (value - min) / (max - min) * plotWidth
				: bottom - (value - min) / (max - min) * plotHeight;

			// If the plot would be narrower or shorter than 20 pixels, no axes or data are drawn,
			// and no hits are added.
			if (plotWidth < 20 || plotHeight < 20)
				return;

			// Grid and value ticks.
			int index = 0;
			for (double v = min; v <= max + step / 2; v += step, index++) {
				double pixel = ValueToPixel(v);
				cr.SetSourceRGB(0.88, 0.88, 0.88);
				cr.LineWidth = 1;
				if (horizontal) {
					// Rounding and adding 0.5 puts each 1-pixel grid line on a pixel centre, so it
					// is not blurred across two rows or columns.
					cr.MoveTo(Math.Round(pixel) + 0.5, top);
					cr.LineTo(Math.Round(pixel) + 0.5, bottom);
				} else {
					cr.MoveTo(left, Math.Round(pixel) + 0.5);
					cr.LineTo(right, Math.Round(pixel) + 0.5);
				}
				cr.Stroke();
				cr.SetSourceRGB(0.35, 0.35, 0.35);
				// The index is clamped because drift in v could make this loop run one step more
				// than the tick-building loop.
				using var layout = Text(cr, ticks[Math.Min(index, ticks.Count - 1)]);
				Measure(layout, out double w, out double h);
				if (horizontal)
					Draw(cr, layout, pixel - w / 2, bottom + 4);
				else
					Draw(cr, layout, left - 6 - w, pixel - h / 2);
			}

			// Axes.
			cr.SetSourceRGB(0.5, 0.5, 0.5);
			cr.MoveTo(left + 0.5, top);
			cr.LineTo(left + 0.5, bottom + 0.5);
			cr.LineTo(right, bottom + 0.5);
			cr.Stroke();

			double zeroPixel = ValueToPixel(0);
			double slotSize = (horizontal ? plotHeight : plotWidth) / categories;
			double groupWidth = slotSize * 0.75;
			// Each category slot uses 75% of its size for the bar group, split evenly among the
			// series. Line charts draw points at the slot centre, so their bar size is 0.
			double barSize = settings.ChartType == ChartType.Line ? 0 : groupWidth / seriesCount;

			for (int c = 0; c < categories; c++) {
				double start = (horizontal ? top : left) + c * slotSize;

				// Category labels.
				cr.SetSourceRGB(0.2, 0.2, 0.2);
				using (var layout = Text(cr, data.Categories[c])) {
					Measure(layout, out double w, out double h);
					if (horizontal) {
						// Horizontal category labels are limited to the width left of the axis and
						// ellipsized, then measured again so they can be right-aligned.
						layout.Width = (int)((left - Margin - 6) * Scale.PangoScale);
						layout.Ellipsize = EllipsizeMode.End;
						Measure(layout, out w, out h);
						Draw(cr, layout, left - 6 - w, start + slotSize / 2 - h / 2);
					} else if (rotateCategories) {
						layout.Width = (int)(Math.Min(categoryWidth, height * 0.3) * Scale.PangoScale);
						layout.Ellipsize = EllipsizeMode.End;
						Measure(layout, out w, out h);
						cr.Save();
						// The label is rotated about a point just below the axis at the slot
						// centre. Save and Restore undo the transform before the next drawing.
						cr.Translate(start + slotSize / 2 + h / 2, bottom + 6);
						cr.Rotate(Math.PI / 4);
						Draw(cr, layout, 0, 0);
						cr.Restore();
					} else {
						Draw(cr, layout, start + slotSize / 2 - w / 2, bottom + 6);
					}
				}

				// Data.
				for (int s = 0; s < seriesCount; s++) {
					double value = data.Series[s].Values[c];
					double valuePixel = ValueToPixel(value);
					bool hover = s == hoverSeries && c == hoverCategory;

					if (settings.ChartType == ChartType.Line) {
						double x = start + slotSize / 2;
						hits.Add(new Hit { Rect = new Cairo.Rectangle(x - 6, valuePixel - 6, 12, 12), Series = s, Category = c });
						// Each point is joined to the previous category's point, one slot to the
						// left, so the line for a series is built up one segment at a time.
						if (c > 0) {
							double previous = ValueToPixel(data.Series[s].Values[c - 1]);
							Color(cr, s);
							cr.LineWidth = 2;
							cr.MoveTo(x - slotSize, previous);
							cr.LineTo(x, valuePixel);
							cr.Stroke();
						}
						Color(cr, s);
						cr.Arc(x, valuePixel, hover ? 5 : 3.5, 0, 2 * Math.PI);
						cr.Fill();
						if (settings.ShowValues)
							DrawValue(cr, x, valuePixel - 8, ChartData.Format(value, data.Series[s].Type, aggregation), centered: true);
					} else {
						double barStart = start + (slotSize - groupWidth) / 2 + s * barSize;
						// Bars run from the zero baseline to the value, so negative values extend
						// down or to the left of zero.
						Cairo.Rectangle rect = horizontal
							? new Cairo.Rectangle(Math.Min(zeroPixel, valuePixel), barStart, Math.Abs(valuePixel - zeroPixel), barSize)
							: new Cairo.Rectangle(barStart, Math.Min(zeroPixel, valuePixel), barSize, Math.Abs(valuePixel - zeroPixel));
						hits.Add(new Hit { Rect = rect, Series = s, Category = c });
						Color(cr, s, hover ? 1 : 0.85);
						// The drawn bar is at least 1 pixel long, so zero values still show a
						// sliver. The hit and outline use the real size.
						cr.Rectangle(rect.X, rect.Y, Math.Max(rect.Width, horizontal ? 1 : 0), Math.Max(rect.Height, horizontal ? 0 : 1));
						cr.Fill();
						if (hover) {
							cr.SetSourceRGB(0.1, 0.1, 0.1);
							cr.LineWidth = 1.5;
							cr.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
							cr.Stroke();
						}
						if (settings.ShowValues) {
							string label = ChartData.Format(value, data.Series[s].Type, aggregation);
							if (horizontal)
								DrawValue(cr, value >= 0 ? rect.X + rect.Width + 4 : rect.X - 4, rect.Y + rect.Height / 2, label, centered: false, flip: value < 0);
							else
								DrawValue(cr, rect.X + rect.Width / 2, value >= 0 ? rect.Y - 3 : rect.Y + rect.Height + 3, label, centered: true, flip: value < 0);
						}
					}
				}
			}
		}

		static void DrawValue(Cairo.Context cr, double x, double y, string text, bool centered, bool flip = false)
		{
			cr.SetSourceRGB(0.2, 0.2, 0.2);
			using var layout = Text(cr, text, 8);
			Measure(layout, out double w, out double h);
			// Centred labels sit above y, or below it when flipped. Other labels are vertically
			// centred and start at x, or end at x when flipped.
			if (centered)
				Draw(cr, layout, x - w / 2, flip ? y : y - h);
			else
				Draw(cr, layout, flip ? x - w : x, y - h / 2);
		}

		static void RenderPie(Cairo.Context cr, double width, double height, double top, ChartData data,
			ChartVisualizerSettings settings, List<Hit> hits, int hoverCategory)
		{
			// Only the first series is shown, and negative values count as 0 for slice sizes and
			// percentages. The legend still shows the raw values.
			var series = data.Series[0];
			double[] values = series.Values.Select(v => Math.Max(v, 0)).ToArray();
			double total = values.Sum();

			// When no value is positive, a translated message is drawn in the middle instead of a
			// chart.
			if (total <= 0) {
				cr.SetSourceRGB(0.35, 0.35, 0.35);
				using var layout = Text(cr, Translator.GetString("No data available."));
				Measure(layout, out double w, out double h);
				Draw(cr, layout, (width - w) / 2, (height - h) / 2);
				return;
			}

			double seriesWidth = 0;
			var seriesTexts = new List<string>();
			if (settings.ShowLegend) {
				for (int c = 0; c < values.Length; c++) {
					seriesTexts.Add(data.Categories[c] + "  " + ChartData.Format(series.Values[c], series.Type, settings.Aggregation)
						+ "  (" + (values[c] / total * 100).ToString("0.#", CultureInfo.CurrentCulture) + "%)");
					using var layout = Text(cr, seriesTexts[c]);
					Measure(layout, out double w, out _);
					seriesWidth = Math.Max(seriesWidth, w + 18);
				}
				// The pie legend is as wide as its widest entry plus its swatch, but no more than
				// 45% of the width. The pie takes the remaining space and has a radius of at least
				// 10.
				seriesWidth = Math.Min(seriesWidth, width * 0.45);
			}

			double plotWidth = width - 2 * Margin - seriesWidth - (seriesWidth > 0 ? Margin : 0);
			double plotHeight = height - top - Margin;
			double radius = Math.Max(10, Math.Min(plotWidth, plotHeight) / 2 - 6);
			double cx = Margin + plotWidth / 2;
			double cy = top + plotHeight / 2;

			// Slices start at 12 o'clock and go clockwise, because y grows downward in Cairo.
			// Zero-size slices are skipped but still use up their palette index.
			double angle = -Math.PI / 2;
			for (int c = 0; c < values.Length; c++) {
				double sweep = values[c] / total * 2 * Math.PI;
				if (sweep <= 0)
					continue;
				// The hovered slice sticks out 4 pixels. Its white outline separates it from the
				// slices next to it.
				double current = c == hoverCategory ? radius + 4 : radius;
				Color(cr, c);
				cr.MoveTo(cx, cy);
				cr.Arc(cx, cy, current, angle, angle + sweep);
				cr.ClosePath();
				cr.Fill();
				cr.SetSourceRGB(1, 1, 1);
				cr.LineWidth = 1.5;
				cr.MoveTo(cx, cy);
				cr.Arc(cx, cy, current, angle, angle + sweep);
				cr.ClosePath();
				cr.Stroke();
				// The hit radius is always radius + 4, so the pointer stays on a slice while it is
				// enlarged.
				hits.Add(new Hit { Rect = new Cairo.Rectangle(cx, cy, radius + 4, 0), Series = 0, Category = c, StartAngle = angle, EndAngle = angle + sweep });

				// Percentage label inside the slice.
				if (sweep > 0.25) {
					double labelAngle = angle + sweep / 2;
					string percent = (values[c] / total * 100).ToString("0.#", CultureInfo.CurrentCulture) + "%";
					cr.SetSourceRGB(1, 1, 1);
					using var layout = Text(cr, percent, 9, bold: true);
					Measure(layout, out double w, out double h);
					double labelDistance = current * 0.65;
					Draw(cr, layout, cx + Math.Cos(labelAngle) * labelDistance - w / 2, cy + Math.Sin(labelAngle) * labelDistance - h / 2);
				}
				angle += sweep;
			}

			// Legend.
			if (seriesWidth > 0) {
				double x = width - Margin - seriesWidth;
				double y = top;
				for (int c = 0; c < seriesTexts.Count; c++) {
					using var layout = Text(cr, seriesTexts[c]);
					layout.Width = (int)((seriesWidth - 18) * Scale.PangoScale);
					layout.Ellipsize = EllipsizeMode.End;
					Measure(layout, out _, out double h);
					// Entries stop once the next one would pass the bottom margin. The entry for
					// the hovered slice is drawn in full black.
					if (y + h > height - Margin)
						break;
					Color(cr, c);
					cr.Rectangle(x, y + (h - 10) / 2, 10, 10);
					cr.Fill();
					cr.SetSourceRGB(c == hoverCategory ? 0 : 0.13, c == hoverCategory ? 0 : 0.13, c == hoverCategory ? 0 : 0.13);
					Draw(cr, layout, x + Margin, y);
					y += h + 3;
				}
			}
		}

		static void DrawTooltip(Cairo.Context cr, double width, double height, double x, double y, string text)
		{
			using var layout = Text(cr, text);
			Measure(layout, out double w, out double h);
			// The tooltip is placed 12 pixels right of the pointer and kept between 2 and width -
			// w - 12. If the text is wider than that, the left limit of 2 wins.
			double tooltipX = Math.Min(Math.Max(x + 12, 2), Math.Max(2, width - w - 12));
			// The tooltip goes above the pointer unless it would rise above y = 2. In that case it
			// goes 16 pixels below the pointer.
			double tooltipY = y - h - 16 < 2 ? y + 16 : y - h - 16;
			cr.SetSourceRGBA(0.15, 0.15, 0.15, 0.9);
			cr.Rectangle(tooltipX - 6, tooltipY - 4, w + 12, h + 8);
			cr.Fill();
			cr.SetSourceRGB(1, 1, 1);
			Draw(cr, layout, tooltipX, tooltipY);
		}
	}
}
