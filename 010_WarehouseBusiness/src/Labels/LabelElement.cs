namespace Warehouse.Business.Labels
{
    /// <summary>
    /// One element on a label. Positions and sizes are in millimetres.
    /// </summary>
    public sealed class LabelElement
    {
        /// <summary><c>text</c>, <c>price</c>, <c>barcode</c> or <c>rectangle</c>.</summary>
        public string Type { get; set; } = "text";
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>Clockwise degrees; 0, 90, 180 or 270.</summary>
        public int Rotation { get; set; }

        // Text element properties.
        public string Text { get; set; }   // may contain {{field}} bindings
        /// <summary>
        /// Default font size is 8, in whatever unit the drawing back end applies.
        /// </summary>
        public double FontSize { get; set; } = 8;
        public string FontFamily { get; set; }   // null = the back end's default
        public string Align { get; set; }   // left | center | right
        public string VAlign { get; set; }   // top | middle | bottom
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public string Colour { get; set; }   // #RRGGBB, black when unset

        // Barcode element properties.
        public Symbology Symbology { get; set; }
        /// <summary>
        /// The barcode text is shown unless it is switched off.
        /// </summary>
        public bool ShowText { get; set; } = true;

        // Rectangle element properties.
        public string Stroke { get; set; }   // #RRGGBB
        /// <summary>
        /// Default outline is 0.3 mm.
        /// </summary>
        public double StrokeWidth { get; set; } = 0.3;
        public string Fill { get; set; }

        /// <summary>
        /// Factor a price element's value is multiplied by before it is formatted.
        /// </summary>
        public double Multiplier { get; set; }   // 0 = no stretching

        /// <summary>
        /// A picture, as an address rather than as bytes; it may contain
        /// <c>{{field}}</c> bindings and is resolved at print time.
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// The name of a field; the element is left out when the row's value for it
        /// is missing or blank.
        /// </summary>
        public string HideIfEmpty { get; set; }

        /// <summary>
        /// Every settable property is copied. A new property must be added here, or Resolve will
        /// drop it.
        /// </summary>
        public LabelElement Copy()
        {
            return new LabelElement
            {
                Type = Type, X = X, Y = Y, Width = Width, Height = Height, Rotation = Rotation,
                Text = Text, FontSize = FontSize, FontFamily = FontFamily, Align = Align,
                VAlign = VAlign, Bold = Bold, Italic = Italic, Underline = Underline,
                Colour = Colour, Symbology = Symbology, ShowText = ShowText,
                Stroke = Stroke, StrokeWidth = StrokeWidth, Fill = Fill, Multiplier = Multiplier,
                Image = Image, HideIfEmpty = HideIfEmpty
            };
        }
    }
}
