using System;
using System.Globalization;
using System.Text;

namespace Warehouse.Component
{
    /// <summary>
    /// A text and the look it is shown with, turned into Pango markup: size, colour, weight,
    /// slant, underline and strike-through. The text is escaped for markup unless the style is
    /// made with escape off, for text that already holds markup.
    /// </summary>
    public class PangoStyle : ICloneable
    {
        /// <summary>
        /// Named sizes. Default leaves the size of the widget's font.
        /// </summary>
        public enum TextSize
        {
            Default,
            Tiny,
            XSmall,
            Small,
            Normal,
            NormalPlus,
            Regular,
            Medium,
            Large,
            Larger,
            Big,
            XLarge,
            ExtraLarge,
            XXLarge,
            Huge,
            /// <summary>The setup assistant's progress texts' name for <see cref="Tiny"/>.</summary>
            XX_Small = Tiny
        }

        private bool escape = true;

        public PangoStyle ()
        {
        }

        public PangoStyle (string text, bool escape)
        {
            Text = text;
            this.escape = escape;
        }

        public string Text { get; set; }
        public TextSize Size { get; set; }
        /// <summary>
        /// A size in points that takes the place of Size.
        /// </summary>
        public float? ExactSize { get; set; }
        public string FontFamily { get; set; }
        public ColorD? Color { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikethrough { get; set; }

        public PangoStyle SetText (string text)
        {
            Text = text;
            return this;
        }

        /// <summary>
        /// Sets the text and whether it is escaped for markup (false for text that holds markup).
        /// </summary>
        public PangoStyle SetText (string text, bool escape)
        {
            this.escape = escape;
            return SetText (text);
        }

        /// <summary>
        /// The size in points of a named size, for the font size of the widget that shows it.
        /// </summary>
        public static double GetPointSize (TextSize size, double defaultSize = 10)
        {
            switch (size) {
            case TextSize.Tiny: return defaultSize * 0.6;
            case TextSize.XSmall: return defaultSize * 0.7;
            case TextSize.Small: return defaultSize * 0.85;
            case TextSize.NormalPlus: return defaultSize * 1.1;
            case TextSize.Medium: return defaultSize * 1.2;
            case TextSize.Large: return defaultSize * 1.4;
            case TextSize.Larger: return defaultSize * 1.6;
            case TextSize.Big: return defaultSize * 1.8;
            case TextSize.XLarge: return defaultSize * 2;
            case TextSize.ExtraLarge: return defaultSize * 2.4;
            case TextSize.XXLarge: return defaultSize * 2.8;
            case TextSize.Huge: return defaultSize * 3.5;
            default: return defaultSize;
            }
        }

        /// <summary>
        /// <paramref name="text"/> wrapped in a span with this style's attributes.
        /// </summary>
        public string GetMarkup (string text)
        {
            string body = escape ? GLib.Markup.EscapeText (text ?? string.Empty) : text ?? string.Empty;
            var span = new StringBuilder ("<span");
            if (!string.IsNullOrEmpty (FontFamily))
                span.AppendFormat (" font_family=\"{0}\"", GLib.Markup.EscapeText (FontFamily));
            if (ExactSize.HasValue)
                span.AppendFormat (CultureInfo.InvariantCulture, " size=\"{0}\"", (int) Math.Round (ExactSize.Value * 1024));
            else if (Size != TextSize.Default && Size != TextSize.Normal && Size != TextSize.Regular)
                span.AppendFormat (CultureInfo.InvariantCulture, " size=\"{0}\"", (int) Math.Round (GetPointSize (Size) * 1024));
            if (Color.HasValue)
                span.AppendFormat (" foreground=\"{0}\"", Color.Value);
            if (Bold)
                span.Append (" weight=\"bold\"");
            if (Italic)
                span.Append (" style=\"italic\"");
            if (Underline)
                span.Append (" underline=\"single\"");
            if (Strikethrough)
                span.Append (" strikethrough=\"true\"");
            if (span.Length == 5)
                return body;
            return span.Append ('>').Append (body).Append ("</span>").ToString ();
        }

        public string GetMarkup () => GetMarkup (Text);

        public object Clone () => MemberwiseClone ();

        public static implicit operator string (PangoStyle style) => style?.GetMarkup ();

        public override string ToString () => GetMarkup ();
    }
}
