using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// Reads labels drawn in TRiX by carrying over three things: where things sit,
    /// what they are, and where their text comes from. Images and pictograms are
    /// dropped, and what was dropped is reported.
    /// </summary>
    public static class LabelTrixImport
    {
        /// <summary>Their coordinates are tenths of a millimetre; ours are millimetres.</summary>
        private const double Tenths = 10.0;

        /// <summary>
        /// Their field names mapped to ours. Anything not in the table is left
        /// untouched, because guessing at a name silently prints the wrong thing,
        /// and a label that stays visibly wrong is easier to catch.
        /// </summary>
        private static readonly Dictionary<string, string> FieldNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "PLU Code", "Code" },
                { "Price", "RetailPrice" },
                { "Discounted Price", "DiscountedPrice" },
                { "Barcode", "BarCode" },
                { "Name", "Name" },
                { "Measure", "Measure" },
                { "Catalog", "Catalog" },
                { "Description", "Description" }
            };

        /// <summary>
        /// Reads one label, or returns null when the file is not one of them.
        /// Whatever could not be carried over is named in <paramref name="skipped"/>,
        /// so the caller can say what the printed label will be missing.
        /// </summary>
        public static LabelDefinition Read(string json, out IList<string> skipped)
        {
            // The out list is assigned before any early return, so the caller never sees null,
            // even when the import itself returns null.
            var dropped = new List<string>();
            skipped = dropped;

            if (string.IsNullOrWhiteSpace(json)) return null;

            JsonElement root;
            try
            {
                using (var document = JsonDocument.Parse(json))
                {
                    // Cloned because the document and its memory are released when the using block
                    // ends; without the clone root would point at freed data.
                    root = document.RootElement.Clone();
                }
            }
            catch (JsonException)
            {
                return null;
            }
            if (root.ValueKind != JsonValueKind.Object) return null;

            double width = Millimetres(root, "Width");
            double height = Millimetres(root, "Height");
            // A missing, non-numeric or zero size means the JSON is not a label, which is reported
            // as null, not as an empty definition.
            if (width <= 0 || height <= 0) return null;

            var definition = new LabelDefinition
            {
                Width = width,
                Height = height,
                Background = Colour(Text(root, "Background")),
                Elements = new List<LabelElement>()
            };

            JsonElement elements;
            // A label with no Elements array is still valid, and comes back as a blank label of
            // the right size.
            if (!root.TryGetProperty("Elements", out elements) || elements.ValueKind != JsonValueKind.Array)
            {
                return definition;
            }

            foreach (var source in elements.EnumerateArray())
            {
                var element = Element(source, dropped);
                if (element != null) definition.Elements.Add(element);
            }
            return definition;
        }

        #region Elements

        private enum Family
        {
            Image = 0,
            Text = 1,
            Barcode = 2,
            Figure = 3,
            Sign = 4
        }

        private enum TextKind
        {
            Static = 0,
            Bound = 1,
            Price = 2,
            Date = 3,
            Rich = 4
        }

        private enum FigureKind
        {
            Rectangle = 0,
            Circle = 1,
            Line = 2
        }

        private static LabelElement Element(JsonElement source, IList<string> skipped)
        {
            var element = new LabelElement
            {
                X = Millimetres(source, "X"),
                Y = Millimetres(source, "Y"),
                Width = Millimetres(source, "Width"),
                Height = Millimetres(source, "Height"),
                // An absent colour stays absent rather than defaulting to black.
                Colour = Colour(Text(source, "Color")),
                Bold = Flag(source, "IsBold"),
                Italic = Flag(source, "IsItalic"),
                Underline = Flag(source, "IsUnderlined"),
                FontFamily = Text(source, "Family")
            };

            // The size is carried over as it is.
            double size = Number(source, "Size");
            // Kept unconverted, unlike positions, which are divided by ten. A missing or zero size
            // leaves the designer's default.
            if (size > 0) element.FontSize = size;

            Alignment(Text(source, "Alignment"), element);

            var value = Text(source, "Source") ?? string.Empty;
            // A non-integral Group is truncated, so 1.7 reads as Text. A missing Group reads 0,
            // which is Image and is dropped.
            switch ((Family)(int)Number(source, "Group"))
            {
                case Family.Text:
                    return TextElement(source, element, value, skipped);
                case Family.Barcode:
                    return BarcodeElement(source, element, value, skipped);
                case Family.Figure:
                    return FigureElement(source, element, skipped);
                case Family.Image:
                    Note(skipped, "images");
                    return null;
                case Family.Sign:
                    Note(skipped, "pictograms");
                    return null;
                default:
                    Note(skipped, "elements of a kind this designer does not have");
                    return null;
            }
        }

        private static LabelElement TextElement(
            JsonElement source, LabelElement element, string value, IList<string> skipped)
        {
            // A missing Type reads 0, which is Static, so an untyped text keeps its Source as
            // literal text.
            switch ((TextKind)(int)Number(source, "Type"))
            {
                case TextKind.Static:
                    element.Type = "text";
                    element.Text = value;
                    return element;
                case TextKind.Bound:
                    element.Type = "field";
                    element.Text = Placeholder(value);
                    return element;
                case TextKind.Price:
                    // Carried over as a price, with its multiplier.
                    element.Type = "price";
                    element.Text = Placeholder(value);
                    // A missing multiplier becomes 0, not 1.
                    element.Multiplier = Number(source, "Multiplier");
                    return element;
                case TextKind.Date:
                    Note(skipped, "date elements, which came in as ordinary fields");
                    element.Type = "field";
                    element.Text = Placeholder(value);
                    return element;
                case TextKind.Rich:
                    // Kept as plain text; the styling inside is lost.
                    Note(skipped, "the mixed styling inside rich text");
                    element.Type = "text";
                    element.Text = value;
                    return element;
                default:
                    Note(skipped, "text of a kind this designer does not have");
                    return null;
            }
        }

        /// <summary>
        /// A barcode whose value comes from the Source, as a field placeholder.
        /// </summary>
        private static LabelElement BarcodeElement(
            JsonElement source, LabelElement element, string value, IList<string> skipped)
        {
            Symbology symbology;
            // The numbers skipped here, such as 4, 7 and 8, have no symbology of ours and fall to
            // the default case, which drops the barcode.
            if (!TryGetSymbology((int)Number(source, "Type"), out symbology))
            {
                Note(skipped, "barcodes in a symbology this designer does not draw");
                return null;
            }

            element.Type = "barcode";
            element.Symbology = symbology;
            element.Text = Placeholder(value);
            // Text shows unless PureBarcode is exactly JSON true; a string "true" still shows it.
            element.ShowText = !Flag(source, "PureBarcode");
            return element;
        }

        private static LabelElement FigureElement(
            JsonElement source, LabelElement element, IList<string> skipped)
        {
            // An unparseable or absent border colour takes the fill colour, which may itself be
            // null.
            element.Stroke = Colour(Text(source, "BorderColor")) ?? element.Colour;
            double thickness = Millimetres(source, "BorderThickness");
            if (thickness > 0) element.StrokeWidth = thickness;

            switch ((FigureKind)(int)Number(source, "Type"))
            {
                case FigureKind.Rectangle:
                    element.Type = "rect";
                    return element;
                case FigureKind.Circle:
                    element.Type = "ellipse";
                    return element;
                case FigureKind.Line:
                {
                    // A line's box is sized to its end points when they are given.
                    element.Type = "line";
                    double dx = Math.Abs(Millimetres(source, "X1") - Millimetres(source, "X0"));
                    double dy = Math.Abs(Millimetres(source, "Y1") - Millimetres(source, "Y0"));
                    // When both end points are absent or coincide, the element's own Width and
                    // Height are kept.
                    if (dx > 0 || dy > 0)
                    {
                        element.Width = dx;
                        element.Height = dy;
                    }
                    return element;
                }
                default:
                    Note(skipped, "figures of a kind this designer does not have");
                    return null;
            }
        }

        /// <summary>
        /// Maps their barcode type numbers to ours. A type without a match is
        /// skipped rather than drawn as something else.
        /// </summary>
        private static bool TryGetSymbology(int theirs, out Symbology symbology)
        {
            switch (theirs)
            {
                case 0:
                    symbology = Symbology.UpcA;
                    return true;
                case 1:
                    symbology = Symbology.Ean8;
                    return true;
                case 2:
                    symbology = Symbology.Ean13;
                    return true;
                case 3:
                    symbology = Symbology.Code39;
                    return true;
                case 5:
                    symbology = Symbology.Code128;
                    return true;
                case 6:
                    symbology = Symbology.Itf;
                    return true;
                case 9:
                    symbology = Symbology.QrCode;
                    return true;
                case 10:
                    symbology = Symbology.DataMatrix;
                    return true;
                default:
                    // Assigned only because an out parameter must be set; callers discard it when
                    // false is returned.
                    symbology = Symbology.Code128;
                    return false;
            }
        }

        /// <summary>
        /// TRiX ones compose out of a horizontal and a vertical band as one value.
        /// </summary>
        private static void Alignment(string alignment, LabelElement element)
        {
            string value = (alignment ?? string.Empty).Trim();

            // The value is matched by prefix and suffix, for example "RightBottom" gives right and
            // bottom. A lone "Center" gives center and middle, and anything unrecognised gives
            // left and top.
            if (value.StartsWith("Center", StringComparison.OrdinalIgnoreCase)) element.Align = "center";
            else if (value.StartsWith("Right", StringComparison.OrdinalIgnoreCase)) element.Align = "right";
            else element.Align = "left";

            if (value.EndsWith("Center", StringComparison.OrdinalIgnoreCase)) element.VAlign = "middle";
            else if (value.EndsWith("Bottom", StringComparison.OrdinalIgnoreCase)) element.VAlign = "bottom";
            else element.VAlign = "top";
        }

        /// <summary>
        /// Reads a hex colour, with or without a leading <c>#</c> and an alpha
        /// channel, into the RGB this designer understands.
        /// </summary>
        private static string Colour(string value)
        {
            string hex = (value ?? string.Empty).Trim().TrimStart('#');

            // Eight digits carry the alpha channel in front, which is dropped.
            if (hex.Length == 8) hex = hex.Substring(2);
            if (hex.Length != 6) return null;

            foreach (char character in hex)
            {
                if (!Uri.IsHexDigit(character)) return null;
            }
            return "#" + hex.ToLowerInvariant();
        }

        private static void Note(IList<string> skipped, string what)
        {
            // Each reason is listed once however many elements hit it, in the order first met.
            if (!skipped.Contains(what)) skipped.Add(what);
        }

        #endregion

        #region Values

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Theirs is a data reference, ours is what is drawn.</summary>
        private static string Placeholder(string field)
        {
            string name = (field ?? string.Empty).Trim();
            string ours;
            // Names are trimmed and matched ignoring case, so " plu code " becomes {{Code}}. An
            // empty Source yields {{}}.
            return "{{" + (FieldNames.TryGetValue(name, out ours) ? ours : name) + "}}";
        }

        private static double Millimetres(JsonElement source, string name)
        {
            // Ten tenths to the millimetre: 125 in the file becomes 12.5 mm.
            return Number(source, name) / Tenths;
        }

        /// <summary>
        /// Numbers may be stored as JSON numbers or as text; both are read.
        /// </summary>
        private static double Number(JsonElement source, string name)
        {
            JsonElement value;
            if (!source.TryGetProperty(name, out value)) return 0;
            switch (value.ValueKind)
            {
                case JsonValueKind.Number:
                    return value.GetDouble();
                case JsonValueKind.String:
                    double parsed;
                    // Text is read in invariant culture, so "12,5" is not twelve and a half.
                    // Unparseable text reads as 0, the same as an absent value.
                    return double.TryParse(value.GetString(), NumberStyles.Any, Invariant, out parsed)
                        ? parsed : 0;
                default:
                    return 0;
            }
        }

        private static bool Flag(JsonElement source, string name)
        {
            JsonElement value;
            return source.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.True;
        }

        private static string Text(JsonElement source, string name)
        {
            JsonElement value;
            if (!source.TryGetProperty(name, out value) || value.ValueKind != JsonValueKind.String)
            {
                return null;
            }
            return value.GetString();
        }

        #endregion
    }
}
