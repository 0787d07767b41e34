using System;
using System.Collections.Generic;
using Pango;
using Warehouse.Business.Geometry;

namespace Warehouse.Component
{
	/// <summary>
	/// Measures markup in a Pango layout and finds the text size that fits a box. Every call leaves
	/// the layout holding the measured markup, width and ellipsizing, ready to be shown; fitted
	/// sizes are remembered by markup and box.
	/// </summary>
	public class PangoTextSizeMeasurementCache
	{
		/// <summary>
		/// How text is fitted into a box.
		/// </summary>
		public enum TextFitType
		{
			/// <summary>The largest of the named sizes from MinSize to MaxSize that fits.</summary>
			Standard,
			/// <summary>The largest exact point size from MinExactSize to MaxExactSize that fits.</summary>
			Exact,
			/// <summary>The size of the markup, cut with an ellipsis at the box width.</summary>
			Truncate
		}

		private readonly Dictionary<string, float> fittedExactSizes = new Dictionary<string, float> ();
		private readonly Dictionary<string, PangoStyle.TextSize> fittedSizes = new Dictionary<string, PangoStyle.TextSize> ();

		public float MinExactSize { get; set; } = 6;
		public float MaxExactSize { get; set; } = 72;
		public PangoStyle.TextSize MinSize { get; set; } = PangoStyle.TextSize.Tiny;
		public PangoStyle.TextSize MaxSize { get; set; } = PangoStyle.TextSize.Huge;

		/// <summary>
		/// Lays out <paramref name="markup"/> at <paramref name="width"/> pixels (no width: one
		/// unwrapped line) and returns its size in pixels.
		/// </summary>
		public SizeI MeasureMarkup (Layout layout, string markup, double? width = null, EllipsizeMode ellipsizeMode = EllipsizeMode.None)
		{
			layout.Width = width.HasValue ? (int) (Math.Max (0, width.Value) * Pango.Scale.PangoScale) : -1;
			layout.Ellipsize = width.HasValue ? ellipsizeMode : EllipsizeMode.None;
			layout.SetMarkup (markup ?? string.Empty);
			layout.GetPixelSize (out int w, out int h);
			return new SizeI (w, h);
		}

		public SizeI MeasureMarkup (Layout layout, PangoStyle style, double? width = null, EllipsizeMode ellipsizeMode = EllipsizeMode.None)
		{
			return MeasureMarkup (layout, style.ToString (), width, ellipsizeMode);
		}

		/// <summary>
		/// Sets on <paramref name="style"/> the largest exact size from MinExactSize to MaxExactSize
		/// at which its text fits <paramref name="width"/> by <paramref name="height"/> pixels (the
		/// smallest when none fits) and returns the size of the text.
		/// </summary>
		public SizeI FitExactSizeMarkup (Layout layout, PangoStyle style, int width, int height = int.MaxValue, EllipsizeMode ellipsizeMode = EllipsizeMode.None)
		{
			string key = $"{style.GetMarkup (style.Text)}|{width}|{height}|{MinExactSize}|{MaxExactSize}";
			if (!fittedExactSizes.TryGetValue (key, out float size)) {
				float low = MinExactSize, high = Math.Max (MinExactSize, MaxExactSize);
				size = low;
				while (high - low > 0.5f) {
					float middle = (low + high) / 2;
					style.ExactSize = middle;
					SizeI measured = MeasureMarkup (layout, style, width);
					if (measured.Width <= width && measured.Height <= height) {
						size = middle;
						low = middle;
					} else
						high = middle;
				}
				style.ExactSize = high;
				SizeI top = MeasureMarkup (layout, style, width);
				if (top.Width <= width && top.Height <= height)
					size = high;
				fittedExactSizes [key] = size;
			}
			style.ExactSize = size;
			return MeasureMarkup (layout, style, width, ellipsizeMode);
		}

		/// <summary>
		/// Sets on <paramref name="style"/> the largest named size from MinSize to MaxSize at which
		/// its text fits the box (the smallest when none fits) and returns the size of the text.
		/// </summary>
		public SizeI FitSizeMarkup (Layout layout, PangoStyle style, int width, int height)
		{
			string key = $"{style.GetMarkup (style.Text)}|{width}|{height}|{MinSize}|{MaxSize}";
			if (!fittedSizes.TryGetValue (key, out PangoStyle.TextSize size)) {
				size = MinSize;
				foreach (PangoStyle.TextSize candidate in Enum.GetValues (typeof (PangoStyle.TextSize))) {
					if (PangoStyle.GetPointSize (candidate) < PangoStyle.GetPointSize (MinSize) || PangoStyle.GetPointSize (candidate) > PangoStyle.GetPointSize (MaxSize))
						continue;
					style.Size = candidate;
					SizeI measured = MeasureMarkup (layout, style, width);
					if (measured.Width <= width && measured.Height <= height && PangoStyle.GetPointSize (candidate) >= PangoStyle.GetPointSize (size))
						size = candidate;
				}
				fittedSizes [key] = size;
			}
			style.Size = size;
			return MeasureMarkup (layout, style, width);
		}

		/// <summary>
		/// Fits the text of <paramref name="style"/> into the box the way <paramref name="fitType"/>
		/// says and returns the size of the text.
		/// </summary>
		public SizeI FitMarkup (TextFitType fitType, Layout layout, PangoStyle style, int width, int height)
		{
			switch (fitType) {
			case TextFitType.Exact:
				return FitExactSizeMarkup (layout, style, width, height);
			case TextFitType.Standard:
				return FitSizeMarkup (layout, style, width, height);
			default:
				return MeasureMarkup (layout, style, width, EllipsizeMode.End);
			}
		}
	}
}
