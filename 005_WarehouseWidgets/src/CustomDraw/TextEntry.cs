/*
 * Draws a single-line text field and edits its text from key presses without a native entry
 * widget. OnDraw paints a rounded background, an optional border and a prefix image. It then draws
 * the text, or the placeholder when the text is blank, at a font size fitted to the remaining
 * space, and finally an optional blinking cursor that schedules its own redraws.
 * OnButtonPressEvent reports focus in or out depending on whether a left click lands inside the
 * field. OnKeyPressEvent applies Escape, Backspace and printable keys to Text, then forwards the
 * event to KeyPressEvent listeners.
 */
using System;
using Cairo;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation;

namespace Warehouse.Widgets.CustomDraw
{
    public class TextEntry : CustomDrawable
    {
        private readonly PangoTextSizeMeasurementCache measurementCache = new PangoTextSizeMeasurementCache();
        public event EventHandler FocusInEvent;
        public event EventHandler FocusOutEvent;
        public event EventHandler<KeyPressEventArgs> KeyPressEvent;
        /// <summary>
        /// The default colors are written as 0-255 channel values divided into Cairo's 0-1 range.
        /// </summary>
        private Color bgColor = new Color(0xF5 / 255.0, 0xF5 / 255.0, 0xF5 / 255.0);
        private CairoCorners bgCorners = CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight;
        private Color textColor = new Color(0x26 / 255.0, 0x26 / 255.0, 0x26 / 255.0);
        private Color phColor = new Color(0x84 / 255.0, 0x84 / 255.0, 0x84 / 255.0);
        private double borderWidth;
        private Color borderColor = new Color(0x58 / 255.0, 0x59 / 255.0, 0x5B / 255.0);
        private string displayText = string.Empty;
        protected string placeholderText;
        private HorizontalAlignment alignment = HorizontalAlignment.Center;
        private bool showCursor;
        private bool openVirtualKeyboardOnClick = true;
        private float? lastFontSize;
        private Image prefixImage;

        public TextEntry(object parent)
            : base(parent, true)
        {
        }

        /// <summary>
        /// Unlike Text, the appearance setters below don't queue a redraw; a change shows on the
        /// next draw.
        /// </summary>
        public Color BgColor
        {
            get { return bgColor; }
            set { bgColor = value; }
        }

        public CairoCorners BgCorners
        {
            get { return bgCorners; }
            set { bgCorners = value; }
        }

        public Color FgColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        public Color FgPlaceholderColor
        {
            get { return phColor; }
            set { phColor = value; }
        }

        public double BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }


        public string Text
        {
            get { return displayText; }
            set
            {
                // The widget redraws only on a real change, and the key handling assigns through
                // this setter, so each edit repaints.
                if (displayText == value)
                    return;
                displayText = value;
                QueueDrawIdle();
            }
        }

        public string PlaceholderText
        {
            get { return placeholderText; }
            set { placeholderText = value; }
        }

        public HorizontalAlignment TextAlignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        public bool ShowCursor
        {
            get { return showCursor; }
            set { showCursor = value; }
        }

        public float? LastFontSize
        {
            get { return lastFontSize; }
        }

        public Image PrefixImage
        {
            get { return prefixImage; }
            set { prefixImage = value; }
        }

        public bool OpenVirtualKeyboardOnClick
        {
            get { return openVirtualKeyboardOnClick; }
            set { openVirtualKeyboardOnClick = value; }
        }

        /// <summary>
        /// Subclasses can override this to show something other than the stored text; the
        /// placeholder test in OnDraw still looks at the stored text.
        /// </summary>
        protected virtual string GetDisplayText()
        {
            return displayText;
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (Visible == false)
                return;

            var alloc = Allocation;
            context.SetColor(bgColor);
            context.RoundedRectangle(alloc.X, alloc.Y, alloc.Width, alloc.Height,
                10, bgCorners, false);
            context.Fill();

            if (borderWidth > 0)
            {
                context.SetColor(borderColor);
                // The border rectangle is inset by its own width on each side.
                context.RoundedRectangle(alloc.X + borderWidth, alloc.Y + borderWidth,
                    alloc.Width - borderWidth * 2, alloc.Height - borderWidth * 2,
                    10, bgCorners, false);
                context.Context.LineWidth = borderWidth;
                context.Stroke();
            }

            var x = alloc.X;
            var totalWidth = alloc.Width;
            // With a prefix image, the image sits 10 pixels from the left and the text area starts
            // after the image width plus 10.
            if (PrefixImage != null)
            {
                context.SetSourcePixbuf(PrefixImage.Pixbuf, alloc.X + 10, alloc.Y + (alloc.Height - PrefixImage.Pixbuf.Height) / 2);
                context.Paint();
                x += PrefixImage.Pixbuf.Width + 10;
                totalWidth -= PrefixImage.Pixbuf.Width + 10;
            }

            // Whitespace-only text counts as empty, so the placeholder shows; a blank placeholder
            // leaves the text drawn instead.
            bool usePlaceholder = String.IsNullOrWhiteSpace(displayText) && !String.IsNullOrWhiteSpace(placeholderText);

            var displayMarkup = new PangoStyle
            {
                Text = usePlaceholder ? placeholderText : GetDisplayText(),
            };
            // The height limit is half the field for the placeholder and two thirds for real text,
            // so for a 60-pixel field the limits are 30 and 40 pixels and the placeholder gets the
            // smaller font.
            var textSize = measurementCache.FitExactSizeMarkup(context.Layout,
                displayMarkup, (int)totalWidth, (int)(alloc.Height / (usePlaceholder ? 2d : 1.5d)));
            // Records the markup's ExactSize right after fitting; LastFontSize exposes it.
            lastFontSize = displayMarkup.ExactSize;
            context.Layout.Ellipsize = Pango.EllipsizeMode.None;
            context.Layout.Alignment = Pango.Alignment.Center;
            // A width of -1 removes the layout's width limit, so the text is laid out at its
            // natural width without wrapping.
            context.Layout.Width = -1;
            context.Layout.SetMarkup((string)displayMarkup);

            context.SetColor(usePlaceholder ? phColor : textColor);

            double dx;
            switch (alignment)
            {
                // Center ignores margins, Right keeps a 10-pixel right margin, and Left or any
                // other value places the text 10 pixels in.
                case HorizontalAlignment.Center: dx = x + (totalWidth - textSize.Width) / 2; break;
                case HorizontalAlignment.Right: dx = x + totalWidth - textSize.Width - 10; break;
                default: dx = x + 10; break;
            }

            var dy = alloc.Y + (alloc.Height - textSize.Height) / 2;
            context.MoveTo(dx, dy);
            context.ShowLayout();

            // No cursor is drawn unless ShowCursor is on and the top-level widget exists and is
            // sensitive.
            if (!showCursor || TopWidget?.Sensitive != true)
                return;

            // The cursor goes just after the text, or at the placeholder's left edge.
            dx += usePlaceholder ? 0.5 : textSize.Width + 1.5;

            // blinking cursor
            var color = textColor;
            // The blink follows the millisecond of the current second: it fades out over 0-250, is
            // hidden for 250-500, fades in over 500-750 and is solid for 750-1000. Fading phases
            // redraw every 50 ms and steady phases once at the phase end; at 100 ms the alpha is
            // 0.6 and the next draw comes in 50 ms.
            var time = DateTime.Now.Millisecond;
            if (time < 250)
            {
                color.A = (250 - time) / 250d;
                QueueDrawIdle(50);
            }
            else if (time < 500)
            {
                color.A = 0;
                QueueDrawIdle(500 - time);
            }
            else if (time < 750)
            {
                color.A = (time - 500) / 250d;
                QueueDrawIdle(50);
            }
            else
            {
                color.A = 1;
                QueueDrawIdle(1000 - time);
            }
            context.SetColor(color);
            context.LineWidth = 1;
            context.MoveTo(dx, dy);
            context.LineTo(dx, dy + textSize.Height);
            context.Stroke();
        }

        protected override void OnButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
        {
            try
            {
                // Only a single left-button press is considered; other event types, such as double
                // clicks, are ignored.
                if (EventsAllowed && Visible && Sensitive
                    && args.Event.Button == 1
                    && args.Event.Type == Gdk.EventType.ButtonPress)
                {
                    if (EventsAllocation.Contains(args.Event.X, args.Event.Y))
                    {
                        // The press is marked handled only when the virtual keyboard is opened.
                        if (OpenVirtualKeyboardOnClick)
                        {
                            VirtualKeyboardHelper.OpenVirtualKeyboard();
                            args.RetVal = true;
                        }
                        FocusInEvent?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        // A left press outside the field that still reaches this widget signals
                        // loss of focus.
                        FocusOutEvent?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the handlers are logged and not rethrown.
                ErrorHandling.LogException(ex);
            }
        }

        /// <summary>
        /// This is public and not an override, so it runs only when a caller forwards key events to
        /// it.
        /// </summary>
        public void OnKeyPressEvent(object o, KeyPressEventArgs args)
        {
            var key = args.Event.Key;
            switch (key)
            {
                case Gdk.Key.Escape:
                    // Escape clears the text; on an empty field the key is left unhandled.
                    if (!String.IsNullOrEmpty(displayText))
                    {
                        Text = String.Empty;
                        args.RetVal = true;
                    }
                    break;
                case Gdk.Key.BackSpace:
                    if (!String.IsNullOrEmpty(displayText))
                    {
                        Text = displayText.Substring(0, displayText.Length - 1);
                        args.RetVal = true;
                    }
                    break;
                // Enter keys change nothing and are left unhandled, so listeners can act on them.
                case Gdk.Key.Return:
                case Gdk.Key.KP_Enter:
                    break;
                default:
                    // Keys held with Ctrl or Alt are never inserted. ToUnicode gives 0 for keys
                    // without a character, such as arrows, and those are also left unhandled.
                    if ((args.Event.State & (KeyShortcuts.ControlModifier | KeyShortcuts.AltModifier)) == 0)
                    {
                        char ch = (char)Gdk.Keyval.ToUnicode((uint)key);
                        if (ch != 0)
                        {
                            Text += ch;
                            args.RetVal = true;
                        }
                    }
                    break;
            }
            // Listeners always get the event after editing and can read RetVal to see whether it
            // was consumed.
            KeyPressEvent?.Invoke(this, args);
        }
    }
}
