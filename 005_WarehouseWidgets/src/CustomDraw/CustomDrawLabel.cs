using System;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// A simple custom-drawable label with support for pango markup and automatic aligning.
    /// </summary>
    public class CustomDrawLabel : CustomDrawable
    {
        /// <summary>
        /// Caches Pango measurements used both for the minimal size and for drawing.
        /// </summary>
        private readonly PangoTextSizeMeasurementCache measurementCache =
            new PangoTextSizeMeasurementCache();
        private string text = null;
        private PangoStyle markup = null;
        private Warehouse.Component.Documenting.HorizontalAlignment horizAlign = Warehouse.Component.Documenting.HorizontalAlignment.Center;
        private MessageTheme theme = MessageLightTheme.Instance;
        private bool fitTextSize = true;

        /// <summary>Creates new <see cref="CustomDrawLabel"/> instance.</summary>
        /// <param name="parent">Parent window.</param>
        public CustomDrawLabel(object parent)
            : base(parent, true)
        {
        }

        /// <summary>
        /// Gets or sets the plain text to display.
        /// The text is used only when <see cref="Markup"/> property is not set.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                if (text == value)
                    return;
                text = value;
                QueueDrawIdle();
            }
        }
        /// <summary>
        /// Gets or sets pango markup.
        /// When set, it takes precedence over <see cref="Text"/> property.
        /// </summary>
        public PangoStyle Markup
        {
            get => markup;
            set
            {
                if (markup == value)
                    return;
                markup = value;
                QueueDrawIdle();
            }
        }
        /// <summary>
        /// Gets or sets horizontal alignment.
        /// </summary>
        public Warehouse.Component.Documenting.HorizontalAlignment HorizontalAlignment
        {
            get => horizAlign;
            set
            {
                if (horizAlign == value)
                    return;
                horizAlign = value;
                QueueDrawIdle();
            }
        }
        /// <summary>
        /// Gets or sets theme for this label.
        /// </summary>
        public MessageTheme Theme
        {
            get => theme;
            set
            {
                if (theme == null)
                {
                    throw new ArgumentNullException();
                }
                theme = value;
            }
        }
        /// <summary>
        /// Influences whether text marked with <see cref="Markup"/> will have its size adjusted to match alocation.
        /// </summary>
        public bool FitTextSize
        {
            get => fitTextSize;
            set => fitTextSize = value;
        }

        #region CustomDrawable members
        /// <summary>
        /// Gets minimal size of this label.
        /// </summary>
        /// <param name="context">An instance of <see cref="CustomDrawContext"/> class.</param>
        /// <param name="width">Current width of control.</param>
        /// <returns>Minimal size of this label.</returns>
        public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
        {
            // The cached minimal size is reused only when it was computed for the same requested
            // width. An invisible label returns whatever is cached.
            if (!Visible
                || (minimalSize != SizeI.Empty
                && minimalSizeWidth == width))
                return minimalSize;
            
            var style = markup;
            // Plain text is wrapped in a temporary style, so Markup always takes precedence over
            // Text.
            if (style == null && !string.IsNullOrWhiteSpace(text))
            {
                style = new PangoStyle
                {
                    Text = text
                };
            }
            if (style != null)
            {
                // The clone keeps the fitted font size from being written back into the caller's
                // markup.
                var markupCopy = (PangoStyle)style.Clone();
                if (FitTextSize)
                {
                    // With fitting on, the minimal size is measured at the smallest allowed exact
                    // size, since drawing can shrink the text down to that size.
                    markupCopy.ExactSize = ((float)measurementCache.MinExactSize);
                }
                minimalSize = measurementCache.MeasureMarkup(context.Layout, (string)markupCopy, ellipsizeMode: Pango.EllipsizeMode.None);
                // 20 px adds 10 px of padding on each side, matching the 10 px insets used in
                // OnDraw.
                minimalSize.Width += 20;
                minimalSize.Height += 20;
            }
            else
            {
                // With no text at all, the fallback minimum is 10x10.
                minimalSize = new SizeI(10, 10);
            }
            minimalSizeWidth = width;
            return GetEnsuredMinimalSize();
        }

        /// <summary>
        /// Draws custom drawable.
        /// </summary>
        /// <param name="context">An instance of <see cref="CustomDrawContext"/> class.</param>
        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
                return;
            var clipping = Allocation;
            var style = markup;
            if (style == null && !string.IsNullOrWhiteSpace(text))
            {
                style = new PangoStyle
                {
                    Text = text
                };
            }
            // Nothing is drawn for empty or whitespace-only text.
            if (string.IsNullOrWhiteSpace(style?.Text))
                return;
            var markupCopy = (PangoStyle)style.Clone();
            // The text is fitted or wrapped into the allocation minus 10 px of padding on each
            // side.
            var clientSize = FitTextSize
                ? measurementCache.FitExactSizeMarkup(context.Layout, markupCopy,
                    (int)(clipping.Width - 20), (int)(clipping.Height - 20),
                    ellipsizeMode: Pango.EllipsizeMode.None)
                : measurementCache.MeasureMarkup(context.Layout, (string)markupCopy, (int)(clipping.Width - 20),
                    ellipsizeMode: Pango.EllipsizeMode.None);
            context.Layout.Ellipsize = Pango.EllipsizeMode.None;
            context.Layout.Alignment = Pango.Alignment.Center;
            // Pango layout widths are in Pango units, so the pixel width is multiplied by the
            // Pango scale.
            context.Layout.Width = (int)(clientSize.Width * Pango.Scale.PangoScale);
            context.Layout.SetMarkup((string)markupCopy);

            switch (horizAlign)
            {
                case Warehouse.Component.Documenting.HorizontalAlignment.Left:
                    // Every alignment centres the text vertically within the allocation; left and
                    // right keep a 10 px inset.
                    context.MoveTo(clipping.X + 10, clipping.Y + (clipping.Height - clientSize.Height) / 2);
                    break;
                case Warehouse.Component.Documenting.HorizontalAlignment.Right:
                    context.MoveTo(
                        clipping.X + clipping.Width - 10 - clientSize.Width,
                        clipping.Y + (clipping.Height - clientSize.Height) / 2);
                    break;
                default:
                    context.MoveTo(
                        clipping.X + (clipping.Width - clientSize.Width) / 2,
                        clipping.Y + (clipping.Height - clientSize.Height) / 2);
                    break;
            }
            context.SetColor(theme.PanelFgColor);
            context.ShowLayout();
        }
        #endregion

        /// <summary>
        /// Sets text of this label.
        /// </summary>
        /// <param name="value">New text.</param>
        public void SetText(string value)
        {
            // When markup is set, the new text is written into it instead of Text, because markup
            // takes precedence when drawing.
            if (markup != null)
                markup.SetText(value, true);
            else
                text = value;
            QueueDrawIdle();
        }
    }
}
