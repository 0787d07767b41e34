using System.Globalization;
using System.Numerics;

namespace Warehouse.Data;

/// <summary>
/// Text helpers for labels and fixed-width receipt lines.
/// </summary>
public static class Str
{
    public static bool IsEmpty(string value) => string.IsNullOrWhiteSpace(value);

    /// <summary>The number in the format given, in the current culture (such as "000" for 007).</summary>
    public static string Int32ToString(int value, string format) => value.ToString(format, CultureInfo.CurrentCulture);

    /// <summary>Whether the text is a whole Base64 value.</summary>
    public static bool IsBase64(this string value)
    {
        if (value == null || value.Length % 4 != 0)
            return false;
        try {
            Convert.FromBase64String(value);
            return true;
        } catch (FormatException) {
            return false;
        }
    }

    /// <summary>A code in groups of four letters or digits joined by dashes, such as ABCD-1234-EF.</summary>
    public static string GetFormattedString(string code) =>
        string.Join("-", Enumerable.Range(0, (code.Length + 3) / 4).Select(i => code.Substring(i * 4, Math.Min(4, code.Length - i * 4))));

    /// <summary>The words of a name written in camel case: "ServicesTransfer" gives "Services Transfer".</summary>
    public static string CamelSpace(string value) => System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, "(?<=[a-z])(?=[A-Z])", " ");

    public static string ToFirstUpper(this string value) =>
        string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1);

    /// <summary>
    /// A size in bytes in <paramref name="unit"/>s (1000 for kB, 1000000 for MB, 1000000000 for GB,
    /// else bytes), rounded up to whole units when <paramref name="roundUp"/>.
    /// </summary>
    public static string GetByteSize(long bytes, bool roundUp, long unit)
    {
        string name = unit switch { 1000L => "kB", 1000000L => "MB", 1000000000L => "GB", _ => "B" };
        double size = name == "B" ? bytes : (double) bytes / unit;
        return (roundUp ? Math.Ceiling(size).ToString(CultureInfo.CurrentCulture) : size.ToString("0.##", CultureInfo.CurrentCulture)) + " " + name;
    }

    public static string ToFirstLower(string value) =>
        string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value.Substring(1);

    /// <summary>The first <paramref name="length"/> characters, or the whole text when shorter.</summary>
    public static string First(this string value, int length) =>
        value == null || value.Length <= length ? value : value.Substring(0, length);

    /// <summary>The last <paramref name="length"/> characters, or the whole text when shorter.</summary>
    public static string Last(this string value, int length) =>
        value == null || value.Length <= length ? value : value.Substring(value.Length - length);

    /// <summary>Shortens the text to the length; with an ellipsis the cut ends in "...".</summary>
    public static string Trim(this string value, int length, bool ellipsis = false)
    {
        if (value == null || value.Length <= length)
            return value;

        return ellipsis && length > 3 ? value.Substring(0, length - 3) + "..." : value.Substring(0, length);
    }

    /// <summary>Pads on the left, or cuts to the length.</summary>
    public static string PadOrTrimLeft(this string value, int length, char pad = ' ')
    {
        value ??= string.Empty;
        return value.Length > length ? value.Substring(0, Math.Max(length, 0)) : value.PadLeft(length, pad);
    }

    /// <summary>Pads on the right, or cuts to the length.</summary>
    public static string PadOrTrimRight(this string value, int length, char pad = ' ')
    {
        value ??= string.Empty;
        return value.Length > length ? value.Substring(0, Math.Max(length, 0)) : value.PadRight(length, pad);
    }

    public static string AlignCenter(string value, int length, char pad = ' ')
    {
        value ??= string.Empty;
        if (value.Length >= length)
            return value.Substring(0, Math.Max(length, 0));

        int left = (length - value.Length) / 2;
        return new string(pad, left) + value + new string(pad, length - value.Length - left);
    }

    public static string AlignRight(string value, int length, char pad = ' ') => PadOrTrimLeft(value, length, pad);

    /// <summary>
    /// One line of <paramref name="length"/> characters: the key on the left, the value on the right and the pad between;
    /// the key is cut when both do not fit.
    /// </summary>
    public static string ToKeyValue(string key, string value, int length, char pad = ' ')
    {
        key ??= string.Empty;
        value ??= string.Empty;
        return PadOrTrimRight(key, Math.Max(length - value.Length, 0), pad) + value;
    }

    /// <summary>The pattern repeated to fill a line of <paramref name="length"/> characters.</summary>
    public static string GetPattern(string pattern, int length) =>
        string.IsNullOrEmpty(pattern) ? new string(' ', Math.Max(length, 0)) : string.Concat(Enumerable.Repeat(pattern, length / pattern.Length + 1)).Substring(0, Math.Max(length, 0));

    /// <summary>The text with each character the map holds replaced by its pair; the others stay.</summary>
    public static string Translate(string value, IDictionary<char, char> map) =>
        value == null ? null : new string(value.Select(c => map.TryGetValue(c, out char to) ? to : c).ToArray());

    /// <summary>Each byte written with <paramref name="format"/> ("X": hexadecimal) in two digits, separated by spaces when <paramref name="separate"/>.</summary>
    public static string ToString(byte[] bytes, string format, bool separate) =>
        string.Join(separate ? " " : string.Empty, bytes.Select(b => b.ToString(format + "2")));

    /// <summary>Keeps the characters the filter accepts.</summary>
    public static string Filter(this string value, Func<char, bool> accept) =>
        value == null ? null : new string(value.Where(accept).ToArray());

    public static string FilterControlCharacters(this string value) => Filter(value, c => !char.IsControl(c));

    /// <summary>
    /// The text in lines of at most <paramref name="width"/> characters, broken at the separators (white space when none
    /// are given) and at its own line ends; a word longer than a line is cut when <paramref name="breakWords"/>, else it
    /// stands alone. No more than <paramref name="maxLines"/> lines.
    /// </summary>
    public static IEnumerable<string> WrapLines(this string text, int width, int maxLines = int.MaxValue, bool breakWords = true, char[] separators = null)
    {
        var lines = new List<string>();
        foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n')) {
            string line = string.Empty;
            foreach (string word in paragraph.Split(separators ?? new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)) {
                string rest = word;
                while (true) {
                    string joined = line.Length == 0 ? rest : line + " " + rest;
                    if (joined.Length <= width) {
                        line = joined;
                        break;
                    }
                    if (line.Length > 0) {
                        lines.Add(line);
                        line = string.Empty;
                    } else if (breakWords) {
                        lines.Add(rest.Substring(0, width));
                        rest = rest.Substring(width);
                    } else {
                        line = rest;
                        break;
                    }
                }
            }
            lines.Add(line);
        }
        return lines.Take(maxLines);
    }

    /// <summary>The text wrapped at <paramref name="width"/> (WrapLines), its lines joined by new lines.</summary>
    public static string Wrap(this string text, int width, int maxLines = int.MaxValue, bool breakWords = true, char[] separators = null) =>
        string.Join("\n", WrapLines(text, width, maxLines, breakWords, separators));

    /// <summary>The text cut to at most <paramref name="length"/> characters.</summary>
    public static string Trim(this string value, int length) => value.Length > length ? value.Substring(0, length) : value;

    /// <summary>The text without emojis and other pictographs (surrogate pairs and symbols).</summary>
    public static string FilterEmojis(string value) => Filter(value, c => !char.IsSurrogate(c) && char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.OtherSymbol);

    /// <summary>Each character as one byte (its code's low byte).</summary>
    public static byte[] ToByteArray(this string value) => value.Select(c => (byte) c).ToArray();

    /// <summary>
    /// The bytes read as one unsigned number, most significant first, written in the base of the
    /// alphabet's length with its characters as digits.
    /// </summary>
    public static string ToFormattedStringOld(this byte[] data, string alphabet)
    {
        BigInteger value = new BigInteger(data.Reverse().Concat(new byte[] { 0 }).ToArray());
        var text = new System.Text.StringBuilder();
        do
        {
            text.Insert(0, alphabet[(int)(value % alphabet.Length)]);
            value /= alphabet.Length;
        } while (value > 0);

        return text.ToString();
    }
}
