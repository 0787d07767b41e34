/*
 * Builds the note string that KdsNote.Parse later splits, keeping '|' only as the part separator
 * and commas only between modifiers.
 */
namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Составление заметки позиции в формате, который разбирает <see cref="KdsNote"/>.
    /// </summary>
    public static class RestaurantNote
    {
        public const int MaxLength = 255;

        /// <summary>
        /// Собирает заметку «модификаторы|заметка|причина возврата»; запятые внутри модификаторов
        /// заменяются пробелом, результат обрезается до <see cref="MaxLength"/>.
        /// </summary>
        public static string Compose(IEnumerable<string> modifiers, string note, string changeNote = null)
        {
            // Each modifier loses '|', line breaks and commas, so it can contain neither
            // separator; blanks and exact repeats are dropped.
            List<string> parts = (modifiers ?? Enumerable.Empty<string>())
                .Select(m => Clean(m, MaxLength).Replace(",", " ")).Select(m => m.Trim())
                .Where(m => m.Length > 0).Distinct(StringComparer.Ordinal).ToList();
            string text = Clean(note);
            string change = Clean(changeNote);
            if (parts.Count == 0 && text.Length == 0 && change.Length == 0) return String.Empty;
            // The first '|' is always written, so KdsNote sees two parts even without modifiers. A
            // note alone gives '|extra hot', and modifiers alone give 'No salt|'.
            string result = String.Join(", ", parts) + "|" + text;
            if (change.Length > 0) result = result + "|" + change;
            // The cut applies to the whole string and can fall inside any part.
            return result.Length <= MaxLength ? result : result.Substring(0, MaxLength);
        }

        public static string Clean(string value, int maxLength = MaxLength)
        {
            if (String.IsNullOrWhiteSpace(value)) return String.Empty;
            string text = value.Replace("|", " ").Replace("\r", " ").Replace("\n", " ").Trim();
            return text.Length <= maxLength ? text : text.Substring(0, maxLength).TrimEnd();
        }
    }
}
