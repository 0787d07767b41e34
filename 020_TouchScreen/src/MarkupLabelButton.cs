/*
 * A custom-drawn rounded button that lays out primary text on the left and an optional bold
 * secondary label on the right. GetMinimalSize measures both at the cache's minimum font size and
 * caches the result until the text, style or width changes. OnDraw fits each text into the
 * remaining inner area. The primary text consumes width first, and the secondary label is then
 * right-aligned in what is left. For either text, a styled PangoStyle wins when it has text, and
 * plain strings are wrapped into default styles only as a fallback.
 */
using System;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;

sealed class MarkupLabelButton : CustomDrawButton
{
	/// <summary>
	/// The plain secondary string is used, bolded, only when secondaryStyle carries no text of its
	/// own.
	/// </summary>
	string secondaryText;
	PangoStyle secondaryStyle;

	public MarkupLabelButton (object parent, string label = null)
		: base (parent, label)
	{
		// These are fill percentages. The measured text is scaled up so it occupies this share of
		// the button.
		XContentFill = 100d;
		YContentFill = 85d;
		TextFitType = PangoTextSizeMeasurementCache.TextFitType.Standard;
		markup = CreateMarkupStyle (label);
		secondaryStyle = CreateSecondaryStyle (string.Empty);
	}

	public string GetSecondaryText () => secondaryText;
	public void SetSecondaryText (string text)
	{
		if (secondaryText == text)
			return;

		secondaryText = text;
		// Clearing the cached size makes the next GetMinimalSize remeasure instead of returning
		// the stale value.
		minimalSize = SizeI.Empty;
		QueueRecalculateWindowSizes ();
		QueueDrawIdle ();
	}

	public PangoStyle GetSecondaryStyle () => secondaryStyle;
	public void SetSecondaryStyle (PangoStyle style)
	{
		if (secondaryStyle == style)
			return;

		secondaryStyle = style;
		minimalSize = SizeI.Empty;
		QueueRecalculateWindowSizes ();
		QueueDrawIdle ();
	}

	public override SizeI GetMinimalSize (CustomDrawContext dc, double? width = null)
	{
		// A hidden button returns whatever is cached. Otherwise the cache is reused only when it
		// was computed for the same width argument.
		if (!Visible || (minimalSize != SizeI.Empty && minimalSizeWidth == width))
			return minimalSize;

		// When markup is hidden, the plain text is measured with a normal-size style instead.
		var markupToSize = markupVisible ? markup : null;
		if (markupToSize == null && !string.IsNullOrWhiteSpace (text))
			markupToSize = CreateMarkupStyle (text);

		if (!string.IsNullOrWhiteSpace (markupToSize?.Text)) {
			// The style is cloned so that forcing the minimum font size leaves the stored style
			// untouched.
			var ps = (PangoStyle)markupToSize.Clone ();
			if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Exact)
				ps.ExactSize = textSizeCache.MinExactSize;
			else if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Standard)
				ps.Size = textSizeCache.MinSize;
			minimalSize = textSizeCache.MeasureMarkup (dc.Layout, ps, null, Pango.EllipsizeMode.None);
			// For example, text measured at 90x17 with fills of 100 and 85 becomes Width
			// ceil(9000/100)=90 and Height ceil(1700/85)=20.
			if (XContentFill > 0d)
				minimalSize.Width = (int)Math.Ceiling (minimalSize.Width * 100 / XContentFill);
			if (YContentFill > 0d)
				minimalSize.Height = (int)Math.Ceiling (minimalSize.Height * 100 / YContentFill);
		} else
			minimalSize = new SizeI (10, 10);

		var labelToSize = secondaryStyle;
		if (string.IsNullOrWhiteSpace (labelToSize?.Text) && !string.IsNullOrWhiteSpace (secondaryText))
			labelToSize = CreateSecondaryStyle (secondaryText);
		if (!string.IsNullOrWhiteSpace (labelToSize?.Text)) {
			var ps = (PangoStyle)labelToSize.Clone ();
			if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Exact)
				ps.ExactSize = textSizeCache.MinExactSize;
			else if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Standard)
				ps.Size = textSizeCache.MinSize;
			// The secondary label sits beside the primary text, so only its width is added. The
			// extra 2 matches the gap OnDraw cuts after the primary text.
			minimalSize.Width += textSizeCache.MeasureMarkup (dc.Layout, ps, null, Pango.EllipsizeMode.None).Width;
			minimalSize.Width += 2;
		}

		minimalSize.Width += (int)ContentMargins.Left;
		minimalSize.Width += (int)ContentMargins.Right;
		minimalSize.Height += (int)ContentMargins.Top;
		minimalSize.Height += (int)ContentMargins.Bottom;
		minimalSizeWidth = width;
		return GetEnsuredMinimalSize ();
	}

	public override void OnDraw (CustomDrawContext dc)
	{
		if (!Visible)
			return;

		var fullArea = Allocation;
		var fadedBgColor = GetFadedBgColor ();
		dc.SetColor (fadedBgColor);
		// The border is stroked at half-pixel offsets so the 1px line lands on whole pixels, and
		// it is drawn in a 0.7 shade of the fill.
		dc.RoundedRectangle (fullArea.X, fullArea.Y, fullArea.Width, fullArea.Height, 10, Corners);
		dc.Fill ();
		dc.LineWidth = 1d;
		dc.SetColor (fadedBgColor.ColorShade (0.7));
		dc.RoundedRectangle (fullArea.X + .5, fullArea.Y + .5, fullArea.Width - 1, fullArea.Height - 1, 10, Corners);
		dc.Stroke ();
		var innerArea = fullArea;
		innerArea.Exclude (ContentMargins);
		PangoStyle markupToDraw = markupVisible ? markup : null;
		if (markupToDraw == null && !string.IsNullOrWhiteSpace (text))
			markupToDraw = CreateMarkupStyle (text);

		var hasPangoLabel = !string.IsNullOrWhiteSpace (markupToDraw?.Text);
		var labelToDraw = secondaryStyle;
		if (string.IsNullOrWhiteSpace (labelToDraw?.Text) && !string.IsNullOrWhiteSpace (secondaryText))
			labelToDraw = CreateSecondaryStyle (secondaryText);

		var hasLabel = !string.IsNullOrWhiteSpace (labelToDraw?.Text);
		SizeI textSize;
		RectangleD textBg;
		if (hasPangoLabel) {
			var markupToDrawCopy = (PangoStyle)markupToDraw.Clone ();
			// The width limit uses /50, so with XContentFill 100 and an inner width of 80 the text
			// may be fitted to 160. The height limit uses /100.
			textSize = textSizeCache.FitMarkup (TextFitType, dc.Layout, markupToDrawCopy, (int)(innerArea.Width * XContentFill / 50), (int)(innerArea.Height * YContentFill / 100));
			// The primary text starts 3px in from the left and is centred vertically in the inner
			// area.
			var textCoordinates = new PointD (innerArea.X + 3, innerArea.Y + (innerArea.Height - textSize.Height) / 2);
			var color = GetFadedFgColor ();
			// A 30%-alpha theme backdrop, inflated 3px by 1px, is drawn only when the text and
			// button background are both dark or both light.
			if (bgColor.HasValue && color.IsDark () == bgColor.Value.IsDark ()) {
				var textBgColor = Sensitive ? theme.BgColor : theme.DisabledBgColor;
				textBgColor.A = .3;
				textBg = new RectangleD (textCoordinates.X, textCoordinates.Y, textSize.Width, textSize.Height);
				textBg.Inflate (3, 1);
				dc.SetColor (textBgColor);
				dc.RoundedRectangle (textBg, 3, CairoCorners.All);
				dc.Fill ();
			}
			dc.Layout.Alignment = Pango.Alignment.Left;
			dc.Layout.Width = (int)(Pango.Scale.PangoScale * textSize.Width);
			dc.Layout.SetMarkup (markupToDrawCopy);
			dc.MoveTo (textCoordinates.X, textCoordinates.Y);
			dc.SetColor (color);
			dc.ShowLayout ();
			// The primary text's width plus a 2px gap is removed, leaving the right-hand remainder
			// for the secondary label.
			innerArea.CutFromLeft (textSize.Width);
			innerArea.CutFromLeft (2);
		}
		if (hasLabel) {
			var labelCopy = (PangoStyle)labelToDraw.Clone ();
			var labelSize = textSizeCache.FitMarkup (TextFitType, dc.Layout, labelCopy, (int)(innerArea.Width * XContentFill / 50), (int)(innerArea.Height * YContentFill / 100));
			// The secondary label is right-aligned 3px from the inner area's right edge.
			var textCoordinates = new PointD (innerArea.X + innerArea.Width - labelSize.Width - 3, innerArea.Y + (innerArea.Height - labelSize.Height) / 2);
			var color = GetFadedFgColor ();
			if (bgColor.HasValue && color.IsDark () == bgColor.Value.IsDark ()) {
				var textBgColor = Sensitive ? theme.BgColor : theme.DisabledBgColor;
				textBgColor.A = .3;
				textBg = new RectangleD (textCoordinates.X, textCoordinates.Y, labelSize.Width, labelSize.Height);
				textBg.Inflate (3, 1);
				dc.SetColor (textBgColor);
				dc.RoundedRectangle (textBg, 3, CairoCorners.All);
				dc.Fill ();
			}
			dc.Layout.Alignment = Pango.Alignment.Right;
			dc.Layout.Width = (int)(Pango.Scale.PangoScale * labelSize.Width);
			dc.Layout.SetMarkup (labelCopy);
			dc.MoveTo (textCoordinates.X, textCoordinates.Y);
			dc.SetColor (color);
			dc.ShowLayout ();
		}

		// While fadeEnd is set, another draw is queued so the fade keeps progressing frame by
		// frame.
		if (fadeEnd.HasValue)
			QueueDrawIdle ();
		displayed = true;
	}

	public override void SetChildLabelText (string text)
	{
		Markup = CreateMarkupStyle (text);
	}

	public MarkupLabelButton AddPressHandler (System.Action<CustomDrawButton> callback)
	{
		// Each call adds another handler that passes this button, ignoring sender. Returning this
		// allows chained setup.
		Pressed += (sender, args) => callback (this);
		return this;
	}

	static PangoStyle CreateMarkupStyle (string text) =>
		new PangoStyle {
			Text = text,
			Size = PangoStyle.TextSize.Normal
		};

	static PangoStyle CreateSecondaryStyle (string label) =>
		new PangoStyle {
			Text = label,
			Size = PangoStyle.TextSize.Normal,
			Bold = true
		};
}
