/*
 * Draws one text message with Pango markup inside the widget's allocation, colored by an explicit
 * Foreground or, when that is null, by the message severity. GetMinimalSize measures the text and
 * stores the size and the width it was measured for; the Text and Markup setters clear that stored
 * size so the next call measures again. OnDraw either fits the text to the allocation or measures
 * it at its own size, sets up the layout, picks the color, and places the text by the two
 * alignments.
 */
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;

namespace Warehouse.Widgets.CustomDraw
{
	public class TextMessage : CustomDrawable
	{
		/// <summary>
		/// Same components as ButtonTheme.BaseGreen; used for Info severity.
		/// </summary>
		static readonly ColorD infoColor = new ColorD(0, 213 / 255.0, 75 / 255.0);
		static readonly ColorD warningColor = Colors.Orange;
		static readonly ColorD errorColor = Colors.Red;

		string text;
		ErrorSeverity severity;
		ColorD? color;

		/// <summary>
		/// Serves both measuring and drawing; MaxTextSize reads and writes its MaxExactSize.
		/// </summary>
		readonly PangoTextSizeMeasurementCache fontSizer = new PangoTextSizeMeasurementCache();
		PangoStyle markup = new PangoStyle();
		HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center;
		VerticalAlignment verticalAlignment = VerticalAlignment.Center;
		bool fitSize = true;

		public TextMessage(object parent, string text = null) : base(parent)
		{
			this.text = text;
		}

		public string Text
		{
			get => text;
			set
			{
				if (text == value)
					return;

				text = value;

				// Setting minimalSize to empty makes the next GetMinimalSize measure the new text.
				minimalSize = SizeI.Empty;
				QueueDrawIdle();
			}
		}

		public PangoStyle Markup
		{
			get => markup;
			set
			{
				if (markup == value)
					return;

				markup = value;

				minimalSize = SizeI.Empty;
				QueueDrawIdle();
			}
		}

		public ErrorSeverity MessageSeverity
		{
			get => severity;
			set
			{
				if (severity == value)
					return;

				severity = value;
				// Severity only selects a color, so the stored minimal size stays valid.
				QueueDrawIdle();
			}
		}

		/// <summary>
		/// Can be null, in which case error severity determines the color
		/// </summary>
		public ColorD? Foreground 
		{ 
			get => color;
			set => color = value;
		}

		public HorizontalAlignment HorizontalAlignment
		{
			get => horizontalAlignment;
			set => horizontalAlignment = value;
		}

		public VerticalAlignment VerticalAlignment 
		{
			get => verticalAlignment;
			set => verticalAlignment = value;
		}

		public bool FitTextSize 
		{
			get => fitSize;
			set => fitSize = value;
		}

		public float MaxTextSize
		{
			get => fontSizer.MaxExactSize;
			set => fontSizer.MaxExactSize = value;
		}

		public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
		{
			// A stored size is reused only if it was measured for the same width.
			if (!Visible || (minimalSize != SizeI.Empty && minimalSizeWidth == width))
				return base.GetMinimalSize(context);

			var ps = markup ?? new PangoStyle();

			// ps is the markup object itself, not a copy, so the text is written into it; null or
			// whitespace text leaves its previous text in place.
			if (!string.IsNullOrWhiteSpace(text))
				ps.SetText(text);

			// The clone takes the forced ExactSize, so the shared markup that OnDraw uses keeps
			// its own size.
			var psMeasure = (PangoStyle)ps.Clone();

			if (FitTextSize)
				psMeasure.ExactSize = fontSizer.MinExactSize;

			minimalSize = fontSizer.MeasureMarkup(context.Layout, psMeasure, null);
			minimalSizeWidth = width;

			return GetEnsuredMinimalSize();
		}

		public override void OnDraw(CustomDrawContext context)
		{
			if (!Visible)
				return;

			var ps = markup ?? new PangoStyle();

			if (!string.IsNullOrWhiteSpace(text))
				ps.SetText(text);

			var alloc = Allocation;

			// Fitting uses the full width but only two thirds of the height, so a 300x60
			// allocation is fitted into 300x40. The returned size drives the placement below.
			var size = FitTextSize ? fontSizer.FitExactSizeMarkup(context.Layout, ps, (int)alloc.Width, (int)(alloc.Height / 1.5)) : fontSizer.MeasureMarkup(context.Layout, ps, (int)alloc.Width);

			context.Layout.Ellipsize = Pango.EllipsizeMode.None;
			context.Layout.Alignment = Pango.Alignment.Center;
			// A width of -1 unsets the Pango layout width, so the text does not wrap at the
			// allocation edge.
			context.Layout.Width = -1;
			context.Layout.SetMarkup(ps);

			if (color != null)
				context.SetColor(color.Value);
			else
			{
				switch (severity)
				{
					case ErrorSeverity.Info:
						context.SetColor(infoColor);
						break;
					case ErrorSeverity.Warning:
						context.SetColor(warningColor);
						break;
					// Error and any other severity value use red.
					default:
						context.SetColor(errorColor);
						break;
				}
			}

			double x;

			switch (horizontalAlignment)
			{
				case HorizontalAlignment.Left:
					x = alloc.X;
					break;

				case HorizontalAlignment.Right:
					x = alloc.X + alloc.Width - size.Width;
					break;

				default:
					// Example: X 10, Width 200, text width 80 gives x 70; Right would give 130.
					x = alloc.X + (alloc.Width - size.Width) / 2;
					break;
			}

			double y;

			switch (verticalAlignment)
			{
				case VerticalAlignment.Top:
					y = alloc.Y;
					break;

				case VerticalAlignment.Bottom:
					y = alloc.Y + alloc.Height - size.Height;
					break;

				default:
					y = alloc.Y + (alloc.Height - size.Height) / 2;
					break;
			}

			// The current point becomes the layout's top-left corner.
			context.MoveTo(x, y);
			context.ShowLayout();
		}
	}
}
