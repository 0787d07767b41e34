using System.Globalization;

namespace Warehouse.Data;

/// <summary>
/// Comparisons of amounts and quantities that forgive the rounding noise of floating point.
/// </summary>
public static class Number
{
    /// <summary>The four bytes of the number, the lowest first (as dBase and other file headers keep it).</summary>
    public static byte[] ToLittleEndianByteArray(this int value)
    {
        return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
    }

    /// <summary>Differences smaller than this count as none.</summary>
    public const double Epsilon = 0.0000001;

    public static bool IsZero(this double value) => Math.Abs(value) < Epsilon;

    public static bool IsEqualTo(this double value, double other) => IsZero(value - other);

    /// <summary>True when the two differ by no more than the tolerance, in percent of the value (an item weight's tolerance).</summary>
    public static bool IsSimilarTo(double value, double other, double tolerance) => Math.Abs(value - other) <= Math.Abs(value) * tolerance / 100 + Epsilon;

    /// <summary>True when the value has no fractional part.</summary>
    public static bool IsWhole(double value) => IsZero(value - Math.Round(value));

    /// <summary>The count of the value's significant digits, its leading and trailing zeros left out (12.5 has 3, 10 and 0.05 have 1).</summary>
    public static int GetNumberOfSignificantDigits(double value) =>
        Math.Abs(value).ToString("0.##########", CultureInfo.InvariantCulture).Replace(".", string.Empty).Trim('0').Length;

    /// <summary>Rounds half away from zero to the given number of digits.</summary>
    public static double Round(double value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);

    /// <summary>The value as an entry shows it for editing: no group separators, all its digits.</summary>
    public static string ToEditString(double value) => value.ToString("0.##########", CultureInfo.CurrentCulture);

    /// <summary>True when the text is a number or an arithmetic expression of numbers.</summary>
    public static bool IsValidExpression(string text) => TryParseExpression(text, out _);

    /// <summary>
    /// The value of a number or an arithmetic expression (+, -, *, /, parentheses) typed into an
    /// entry, with the current culture's or a '.' decimal separator; 0 when the text is empty or invalid.
    /// </summary>
    public static double ParseExpression(string text) => TryParseExpression(text, out double value) ? value : 0;

    /// <summary>The value of a number or an arithmetic expression; false when the text is empty or invalid.</summary>
    public static bool TryParseExpression(string text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;
        var parser = new ExpressionParser(text.Replace(" ", string.Empty));
        return parser.TryExpression(out value) && parser.AtEnd && !double.IsInfinity(value) && !double.IsNaN(value);
    }

    private sealed class ExpressionParser
    {
        private readonly string text;
        private int position;

        public ExpressionParser(string text)
        {
            this.text = text;
        }

        public bool AtEnd => position == text.Length;

        private bool Take(char c)
        {
            if (position >= text.Length || text[position] != c)
                return false;
            position++;
            return true;
        }

        public bool TryExpression(out double value)
        {
            if (!TryTerm(out value))
                return false;
            while (true) {
                bool add = Take('+');
                if (!add && !Take('-'))
                    return true;
                if (!TryTerm(out double term))
                    return false;
                value = add ? value + term : value - term;
            }
        }

        private bool TryTerm(out double value)
        {
            if (!TryFactor(out value))
                return false;
            while (true) {
                bool multiply = Take('*');
                if (!multiply && !Take('/'))
                    return true;
                if (!TryFactor(out double factor))
                    return false;
                value = multiply ? value * factor : value / factor;
            }
        }

        private bool TryFactor(out double value)
        {
            if (Take('-')) {
                bool ok = TryFactor(out value);
                value = -value;
                return ok;
            }
            if (Take('+'))
                return TryFactor(out value);
            if (Take('('))
                return TryExpression(out value) & Take(')');

            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            int start = position;
            while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.' || separator.IndexOf(text[position]) >= 0))
                position++;
            string number = text.Substring(start, position - start);
            if (separator != ".")
                number = number.Replace(separator, ".");
            return double.TryParse(number, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }
    }
}
