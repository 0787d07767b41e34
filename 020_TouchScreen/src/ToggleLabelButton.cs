/*
 * Custom-drawn toggle button with a bold main label, an optional icon and an optional smaller
 * sub-text. GetMinimalSize and OnDraw use the same layout. The sub-text sits at the bottom right,
 * the icon at the right of the remaining area when there is a label (centred otherwise), and the
 * main label to its left. The result of GetMinimalSize is cached in minimalSize for the last
 * available width, so each setter that changes the content clears that cache and queues a resize
 * and redraw.
 */
using System;
using Gdk;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;

internal sealed class ToggleLabelButton : CustomDrawToggleButton
{
	private string subText;
	/// <summary>
	/// When set, this style is drawn as the sub-text instead of building a default style from
	/// subText.
	/// </summary>
	private PangoStyle subTextStyle;

	/// <summary>
	/// A null image path gives a button without an icon; otherwise the image is loaded and its
	/// pixbuf used.
	/// </summary>
	public ToggleLabelButton(object container, string name, string imagePath)
		: this(container, name, imagePath != null ? FormHelper.LoadImage(imagePath).Pixbuf : null)
	{
	}

	public ToggleLabelButton(object container, string name, Pixbuf resource = null)
		: base(container, name, 0, 0, resource, true)
	{
		// Fill values are percentages of the content area the text may use. Minimal sizes divide
		// by them, and drawing multiplies by them.
		XContentFill = 100.0;
		YContentFill = 85.0;
		TextFitType = PangoTextSizeMeasurementCache.TextFitType.Standard;
		markup = CreateMarkupStyle(name);
	}

	public string GetSubText()
	{
		return subText;
	}

	public void SetSubText(string label)
	{
		if (subText == label)
		{
			return;
		}

		subText = label;
		// Clearing the cached size makes the next GetMinimalSize measure again instead of
		// returning stale dimensions.
		minimalSize = SizeI.Empty;
		QueueRecalculateWindowSizes(true);
		QueueDrawIdle();
	}

	public PangoStyle GetSubTextStyle()
	{
		return subTextStyle;
	}

	public void SetSubTextStyle(PangoStyle label)
	{
		if (subTextStyle == label)
		{
			return;
		}

		subTextStyle = label;
		minimalSize = SizeI.Empty;
		QueueRecalculateWindowSizes(true);
		QueueDrawIdle();
	}

	public override SizeI GetMinimalSize(CustomDrawContext context, double? availableWidth = null)
	{
		// A hidden button returns whatever size is cached. A visible one reuses the cache only
		// when it was measured for the same available width.
		if (!Visible || (minimalSize != SizeI.Empty && minimalSizeWidth == availableWidth))
		{
			return minimalSize;
		}

		// Example: width 200 with margins 10 and 10 gives 180, and at XContentFill 100 the text
		// may use all 180.
		if (availableWidth != null)
		{
			availableWidth -= ContentMargins.Left;
			availableWidth -= ContentMargins.Right;
			availableWidth = availableWidth * XContentFill / 100.0;
		}

		var visibleMarkup = markupVisible ? markup : null;
		if (visibleMarkup == null && !string.IsNullOrWhiteSpace(text))
		{
			visibleMarkup = CreateMarkupStyle(text);
		}

		if (!string.IsNullOrWhiteSpace(visibleMarkup?.Text))
		{
			var markup = (PangoStyle)visibleMarkup.Clone();

			// Text is measured at the cache's minimum size, so the result is the smallest size the
			// label can shrink to.
			if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Truncate)
			{
				markup.ExactSize = textSizeCache.MinExactSize;
			}
			else if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Standard)
			{
				markup.Size = textSizeCache.MinSize;
			}

			minimalSize = textSizeCache.MeasureMarkup(context.Layout, markup, availableWidth);

			if (XContentFill > 0)
			{
				// Turns the text size back into the full area. Example: a measured height of 34
				// with YContentFill 85 gives ceil(3400 / 85) = 40.
				minimalSize.Width = (int)Math.Ceiling((double)minimalSize.Width * 100 / XContentFill);
			}

			if (YContentFill > 0)
			{
				minimalSize.Height = (int)Math.Ceiling((double)minimalSize.Height * 100 / YContentFill);
			}
		}
		else
		{
			// Without any label text the button still reserves a 10 by 10 area for the icon and
			// margins to add to.
			minimalSize = new SizeI(10, 10);
		}

		if (resource != null && resource.Height > minimalSize.Height)
		{
			minimalSize.Height = resource.Height;
		}

		if (resource != null)
		{
			// The icon sits beside the text, so its width adds up. A 2 pixel gap is added only
			// when there is text to separate it from.
			minimalSize.Width += resource.Width;

			if (!string.IsNullOrWhiteSpace(visibleMarkup?.Text))
			{
				minimalSize.Width += 2;
			}
		}

		var visibleLabel = subTextStyle;
		if (visibleLabel == null && !string.IsNullOrWhiteSpace(subText))
		{
			visibleLabel = CreateSubTextStyle(subText);
		}

		// The sub-text is stacked under the label, so only its height plus a 2 pixel gap is added.
		// Its width does not widen the button.
		if (!string.IsNullOrWhiteSpace(visibleLabel?.Text))
		{
			var label = (PangoStyle)visibleLabel.Clone();
			if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Truncate)
			{
				label.ExactSize = textSizeCache.MinExactSize;
			}
			else if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Standard)
			{
				label.Size = textSizeCache.MinSize;
			}

			minimalSize.Height += textSizeCache.MeasureMarkup(context.Layout, label, availableWidth).Height;
			minimalSize.Height += 2;
		}

		// Margins are added only after the fill scaling, so they are never scaled by XContentFill
		// or YContentFill.
		minimalSize.Width += (int)ContentMargins.Left;
		minimalSize.Width += (int)ContentMargins.Right;
		minimalSize.Height += (int)ContentMargins.Top;
		minimalSize.Height += (int)ContentMargins.Bottom;

		// Stores the reduced width used for this measurement, which the cache check at the top
		// compares against.
		minimalSizeWidth = availableWidth;
		return GetEnsuredMinimalSize();
	}

	public override void OnDraw(CustomDrawContext g)
	{
		if (!Visible)
		{
			return;
		}

		var allocation = Allocation;
		var c = GetFadedBgColor();
		g.SetColor(c);
		g.RoundedRectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height, 10, Corners, false);
		g.Fill();

		// The outline is offset by half a pixel and shrunk by one so the 1 pixel stroke lands on
		// whole pixels inside the allocation.
		g.LineWidth = 1;
		g.SetColor(c.ColorShade(0.7));
		g.RoundedRectangle(allocation.X + 0.5, allocation.Y + 0.5, allocation.Width - 1, allocation.Height - 1, 10, Corners, false);
		g.Stroke();

		// From here on all placement works inside the content area, which the later steps cut
		// pieces from.
		allocation.Exclude(ContentMargins);

		var visibleMarkup = markupVisible ? markup : null;
		if (visibleMarkup == null && !string.IsNullOrWhiteSpace(text))
		{
			visibleMarkup = CreateMarkupStyle(text);
		}

		var isMarkupVisible = !string.IsNullOrWhiteSpace(visibleMarkup?.Text);

		var visibleLabel = subTextStyle;
		if (visibleLabel == null && !string.IsNullOrWhiteSpace(subText))
		{
			visibleLabel = CreateSubTextStyle(subText);
		}

		// The sub-text is drawn first and then cut from the bottom, so the icon and main label
		// share only the height left above it.
		if (!string.IsNullOrWhiteSpace(visibleLabel?.Text))
		{
			var label = (PangoStyle)visibleLabel.Clone();
			var maxHeight = resource != null ? allocation.Height - resource.Height - 2 : allocation.Height - 2;
			var labelSize = textSizeCache.FitMarkup(TextFitType, g.Layout, label, (int)(allocation.Width * XContentFill / 100), (int)(maxHeight * YContentFill / 100));
			// Anchored to the bottom right, 3 pixels in from the right edge.
			var origin = new PointD(allocation.X + (allocation.Width - labelSize.Width - 3), allocation.Y + (allocation.Height - labelSize.Height));

			var oldColor = GetFadedFgColor();
			// When background and text are both dark or both light, a 30 percent opaque backing is
			// painted behind the text so it stays readable.
			if (bgColor != null && bgColor.Value.IsDark() == oldColor.IsDark())
			{
				var textBgColor = Sensitive ? theme.BgColor : theme.DisabledBgColor;
				textBgColor.A = 0.3;
				var bgRect = new RectangleD(origin.X, origin.Y, labelSize.Width, labelSize.Height);
				bgRect.Inflate(3, 1);
				g.SetColor(textBgColor);
				g.RoundedRectangle(bgRect, 3, CairoCorners.All, false);
				g.Fill();
			}

			g.Layout.Alignment = Pango.Alignment.Right;
			g.Layout.Width = (int)(Pango.Scale.PangoScale * labelSize.Width);
			g.Layout.SetMarkup(label);

			g.MoveTo(origin.X, origin.Y);
			g.SetColor(oldColor);
			g.ShowLayout();

			allocation.CutFromBottom(labelSize.Height);
			allocation.CutFromBottom(2);
		}

		if (resource != null)
		{
			var res = resource;
			if (!Sensitive)
			{
				// The greyed icon is built once from the normal icon and kept for later draws
				// while the button is insensitive.
				if (disabledResource == null)
				{
					disabledResource = new Pixbuf(Colorspace.Rgb, true, 8, resource.Width, resource.Height);
					resource.SaturateAndPixelate(disabledResource, 0.1f, true);
				}

				res = disabledResource;
			}

			RectangleD iconPart;
			// With a label, the icon takes a right-hand strip as wide as itself plus a 2 pixel
			// gap. Without one, it is centred in the whole remaining area.
			if (isMarkupVisible)
			{
				iconPart = allocation.CutFromRight(resource.Width);
				allocation.CutFromRight(2);
			}
			else
			{
				iconPart = allocation;
			}

			var horizontalPadding = (iconPart.Width - resource.Width) / 2;
			g.SetSourcePixbuf(res, iconPart.X + horizontalPadding, iconPart.Y + (iconPart.Height - resource.Height) / 2);
			g.Paint();

			if (isMarkupVisible)
			{
				allocation.AddToRight(iconPart.Width - horizontalPadding - res.Width);
			}
		}

		if (isMarkupVisible)
		{
			var markup = (PangoStyle)visibleMarkup.Clone();
			var labelSize = textSizeCache.FitMarkup(TextFitType, g.Layout, markup, (int)(allocation.Width * XContentFill / 100), (int)(allocation.Height * YContentFill / 100));
			// The main label is left-aligned 3 pixels in and vertically centred in whatever area
			// the sub-text and icon left.
			var origin = new PointD(allocation.X + 3, allocation.Y + (allocation.Height - labelSize.Height) / 2);

			var oldColor = GetFadedFgColor();
			if (bgColor != null && bgColor.Value.IsDark() == oldColor.IsDark())
			{
				var textBgColor = Sensitive ? theme.BgColor : theme.DisabledBgColor;
				textBgColor.A = 0.3;
				var bgRect = new RectangleD(origin.X, origin.Y, labelSize.Width, labelSize.Height);
				bgRect.Inflate(3, 1);
				g.SetColor(textBgColor);
				g.RoundedRectangle(bgRect, 3, CairoCorners.All, false);
				g.Fill();
			}

			g.Layout.Alignment = Pango.Alignment.Left;
			g.Layout.Width = (int)(Pango.Scale.PangoScale * labelSize.Width);
			g.Layout.SetMarkup(markup);

			g.MoveTo(origin.X, origin.Y);
			g.SetColor(oldColor);
			g.ShowLayout();
		}

		// While a fade is in progress another draw is queued, so the animation keeps moving.
		if (fadeEnd != null)
		{
			QueueDrawIdle();
		}

		displayed = true;
	}

	/// <summary>
	/// Plain label text always gets the bold, larger default style.
	/// </summary>
	public override void SetChildLabelText(string value)
	{
		this.Markup = CreateMarkupStyle(value);
	}

	private static PangoStyle CreateMarkupStyle(string value)
	{
		return new PangoStyle
		{
			Text = value,
			Size = PangoStyle.TextSize.Larger,
			Bold = true
		};
	}

	private static PangoStyle CreateSubTextStyle(string value)
	{
		return new PangoStyle
		{
			Text = value,
			Size = PangoStyle.TextSize.Large
		};
	}
}
