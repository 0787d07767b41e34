namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Разбор заметки позиции. Формат в полном виде:
    ///
    /// <c>without sugar, no cucumbers|without mayonnaise|delayed</c>
    ///
    /// модификаторы, заметка, причина возврата. Части разделяет «|», модификаторы между
    /// собой — запятая.
    /// </summary>
    public static class KdsNote
    {
        public sealed class Parts
        {
            public IReadOnlyList<string> Modifiers { get; init; } = Array.Empty<string>();

            public string Note { get; init; } = String.Empty;

            public string ChangeNote { get; init; } = String.Empty;
        }

        /// <summary>
        /// Blank input gives empty parts.
        /// </summary>
        public static Parts Parse(string raw)
        {
            if (String.IsNullOrWhiteSpace(raw))
            {
                return new Parts();
            }
            // With two or more parts, the first is always modifiers and the second is the note. A
            // note that itself contains "|" would shift its tail into ChangeNote.
            string[] segments = raw.Split('|');
            if (segments.Length == 1)
            {
                // Без разделителя вся строка — заметка
                return new Parts { Note = raw.Trim() };
            }
            return new Parts
            {
                Modifiers = segments[0].Split(',')
                    .Select(m => m.Trim()).Where(m => m.Length > 0).ToArray(),
                Note = segments[1].Trim(),
                ChangeNote = segments.Length > 2 ? String.Join("|", segments.Skip(2)).Trim() : String.Empty,
            };
        }
    }
}
