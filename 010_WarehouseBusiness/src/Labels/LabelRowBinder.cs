using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// Substitutes the data fields of a row into element text and images, and formats
    /// the ones that name prices for printing — <c>{{name}}</c>, with the braces the
    /// designer writes.
    /// </summary>
    public static class LabelRowBinder
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Names are word characters and dots, e.g. {{Item.Name}}. Spaces inside the braces do not
        /// match.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"\{\{(?<name>[\w.]+)\}\}", RegexOptions.Compiled);
        /// <summary>
        /// A leading sign, digits and separators. For "12.50 EUR" this is "12.50", and " EUR" is
        /// kept.
        /// </summary>
        private static readonly Regex LeadingNumber = new Regex(@"^\s*[+-]?[\d.,]+", RegexOptions.Compiled);

        /// <summary>
        /// Substitute every <c>{{Name}}</c> in the given text using values from the row.
        /// Names the row does not hold become blank.
        /// </summary>
        public static string Bind(string text, IDictionary<string, string> row)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            // With an empty row, every placeholder becomes blank.
            if (row == null || row.Count == 0) return Placeholder.Replace(text, string.Empty);

            return Placeholder.Replace(text, match =>
            {
                string name = match.Groups["name"].Value;
                // A present key with a null value also becomes blank.
                return row.TryGetValue(name, out var value) ? (value ?? string.Empty) : string.Empty;
            });
        }

        /// <summary>
        /// A price field, formatted as a sale total. A value that does not start with
        /// a number passes through unchanged; whatever follows the number is kept.
        /// </summary>
        public static string Price(string value) => Price(value, multiplier: 1);

        /// <summary>
        /// As <see cref="Price(string)"/>, multiplied first when the multiplier is positive.
        /// </summary>
        public static string Price(string value, double multiplier)
        {
            // Null stays null and empty stays empty.
            if (string.IsNullOrEmpty(value)) return value;

            Match leading = LeadingNumber.Match(value);
            if (!leading.Success) return value;

            string number = leading.Value;
            string rest = value.Substring(leading.Length);

            // The current culture is tried first without group separators, then the invariant
            // culture, then the current culture with group separators. If none parses,
            // the text passes through as it is.
            if (!double.TryParse(number, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double price)
                && !double.TryParse(number, NumberStyles.Any, Invariant, out price)
                && !double.TryParse(number, NumberStyles.Any, CultureInfo.CurrentCulture, out price)) return value;

            // Zero or negative multipliers are ignored. A multiplier of 2 turns "5" into 10 before
            // formatting.
            if (multiplier > 0d) price *= multiplier;

            try
            {
                return Currency.ToString(price, PriceType.SaleTotal) + rest;
            }
            catch
            {
                //    When the formatter fails, fall back to the plain number. 
                return price.ToString(Invariant) + rest;
            }
        }

        /// <summary>
        /// Whether an element is left out of the label for this row: its
        /// <see cref="LabelElement.HideIfEmpty"/> field is missing or blank.
        /// </summary>
        public static bool IsHidden(LabelElement element, IDictionary<string, string> row)
        {
            if (element == null || string.IsNullOrWhiteSpace(element.HideIfEmpty)) return false;

            // The field name is trimmed. A null row hides every element that names a field.
            return row == null || !row.TryGetValue(element.HideIfEmpty.Trim(), out string value) || string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// An element's text with its bindings applied — substitution first, then the
        /// price formatting for a price element.
        /// </summary>
        public static string TextOf(LabelElement element, IDictionary<string, string> row)
        {
            if (element == null) return string.Empty;

            string text = Bind(element.Text, row);

            // Binding happens first, so "{{Price}}" becomes a number before it is formatted.
            return (element.Type ?? string.Empty).Equals("price", StringComparison.OrdinalIgnoreCase) ? Price(text, element.Multiplier) : text;
        }

        /// <summary>
        /// A definition with this row's bindings applied and the hidden elements removed.
        ///
        /// Null in and out: nothing comes back when there is no definition.
        /// </summary>
        public static LabelDefinition Resolve(LabelDefinition definition, IDictionary<string, string> row)
        {
            if (definition == null) return null;

            // A new definition is built so the stored one is never changed. It always has an
            // element list, even when empty.
            var resolved = new LabelDefinition { Width = definition.Width, Height = definition.Height, Background = definition.Background, Border = definition.Border, Elements = new List<LabelElement>() };

            if (definition.Elements == null) return resolved;

            foreach (LabelElement element in definition.Elements)
            {
                if (element == null || IsHidden(element, row)) continue;

                LabelElement copy = element.Copy();
                // Text is bound from the original element, not the copy; both hold the same text.
                copy.Text = TextOf(element, row);
                copy.Image = Bind(element.Image, row);
                // Cleared because hiding has already been applied for this row.
                copy.HideIfEmpty = null;
                resolved.Elements.Add(copy);
            }

            return resolved;
        }
    }
}
