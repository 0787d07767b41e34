/*
 * Keeps the list of modifier buttons offered when writing an item note and decides which buttons a
 * given item group shows. Data passes through Normalize on the way in and out: ToJson normalizes
 * before writing, FromJson normalizes after reading, and Load falls back to Defaults when nothing
 * usable is stored. Names are cleaned of the characters KdsNote uses as separators, so a chosen
 * button cannot break the note format. The list is stored as one shared JSON record in
 * CustomConfig, not per workstation.
 */
using System.Text.Json;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Restaurant
{
    /// <summary>Кнопка модификатора для заметки позиции.</summary>
    public sealed class RestaurantModifier
    {
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// Префиксы групп, где кнопка видна, через запятую. Пусто — везде.
        /// </summary>
        public string Groups { get; set; } = String.Empty;
    }

    /// <summary>
    /// Список кнопок модификаторов: значения по умолчанию, нормализация, хранение в JSON.
    /// </summary>
    public static class RestaurantModifiers
    {
        /// <summary>
        /// Category and Key, with an empty Profile and SubKey, address the single record that Find
        /// reads and Save writes.
        /// </summary>
        public const string Category = "modifiers";
        public const string Key = "restaurant";

        /// <summary>
        /// Clean cuts longer names to this length and trims the cut end.
        /// </summary>
        public const int MaxNameLength = 30;

        /// <summary>
        /// Normalize keeps the first this many distinct names and drops the rest.
        /// </summary>
        public const int MaxCount = 60;

        /// <summary>Первоначальные кнопки.</summary>
        public static List<RestaurantModifier> Defaults()
        {
            // Default buttons have empty Groups, so Applies shows each of them for every group.
            return new[] { "No sugar", "No salt", "No onion", "No garlic", "No parsley", "No dill",
                           "No eggs", "No mushrooms", "No garnish", "In a frying pan", "Well done",
                           "Medium rare", "Short coffee", "Long coffee", "Double coffee", "Cold",
                           "Extra ice", "Extra milk", "Half portion", "Rare", "Hot", "Spicy"
            }.Select(name => new RestaurantModifier { Name = Translator.GetString(name) }).ToList();
        }

        /// <summary>
        /// Чистит имена, убирает пустые и повторяющиеся (регистр не важен) и ограничивает
        /// число кнопок.
        /// </summary>
        public static List<RestaurantModifier> Normalize(IEnumerable<RestaurantModifier> source)
        {
            List<RestaurantModifier> result = new List<RestaurantModifier>();
            // Duplicates are judged after cleaning and ignore case, and the first one is kept. 'No
            // salt' and 'no  salt,' both clean to the same name, so only the first survives.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (RestaurantModifier one in source ?? Enumerable.Empty<RestaurantModifier>())
            {
                // Null entries are skipped instead of failing.
                if (one == null) continue;
                string name = Clean(one.Name);
                if (name.Length == 0 || !seen.Add(name)) continue;
                // A new object is built, so the caller's entries are left unchanged; Groups is
                // rewritten as distinct comma-joined prefixes.
                result.Add(new RestaurantModifier
                {
                    Name = name,
                    Groups = String.Join(",", ParsePrefixes(one.Groups)),
                });
                // The check comes after the add, so the result holds at most MaxCount items.
                if (result.Count >= MaxCount) break;
            }
            return result;
        }

        /// <summary>
        /// Видна ли кнопка для группы: без префиксов — везде, иначе код группы должен
        /// начинаться с одного из них.
        /// </summary>
        public static bool Applies(RestaurantModifier modifier, string groupCode)
        {
            // A null modifier or empty Groups yields no prefixes, so the button shows everywhere.
            List<string> prefixes = ParsePrefixes(modifier?.Groups);
            if (prefixes.Count == 0) return true;
            string code = (groupCode ?? String.Empty).Trim();
            // Matching ignores case and trims the code. Groups '71' matches '710' and '7115' but
            // not '701'. A null or empty code matches no prefix.
            return prefixes.Any(prefix => code.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Имена кнопок, видных для группы.</summary>
        public static List<string> For(IEnumerable<RestaurantModifier> list, string groupCode)
        {
            // Nulls are skipped and list order is kept, so buttons appear in their saved order.
            return (list ?? Enumerable.Empty<RestaurantModifier>()).Where(m => m != null && Applies(m, groupCode)).Select(m => m.Name).ToList();
        }

        public static List<string> ParsePrefixes(string groups)
        {
            // Empty pieces are dropped and repeats removed ignoring case, keeping the first
            // spelling; null gives an empty list.
            return (groups ?? String.Empty).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static string ToJson(IEnumerable<RestaurantModifier> list)
        {
            // Because the list is normalized before it is serialized, the stored JSON is always in
            // normalized form.
            return JsonSerializer.Serialize(Normalize(list));
        }

        public static List<RestaurantModifier> FromJson(string json)
        {
            // Null, rather than an empty list, means nothing usable was read. A stored '[]' parses
            // to an empty list and stays empty, so Load shows no buttons instead of the defaults.
            if (String.IsNullOrWhiteSpace(json)) return null;
            try
            {
                List<RestaurantModifier> parsed = JsonSerializer.Deserialize<List<RestaurantModifier>>(json);
                // A JSON literal null deserializes to null and is passed on the same way as
                // unreadable input.
                return parsed == null ? null : Normalize(parsed);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Читает сохраненный список; если его нет или он не читается — кнопки по умолчанию.
        /// </summary>
        public static List<RestaurantModifier> Load()
        {
            CustomConfig row = Find();
            // A missing record or one without data gives the defaults, and so does data that
            // FromJson cannot read.
            return row?.Data == null
                ? Defaults()
                : FromJson(System.Text.Encoding.UTF8.GetString(row.Data)) ?? Defaults();
        }

        public static void Save(IEnumerable<RestaurantModifier> list)
        {
            CustomConfig row = Find();
            // The first Save creates the record at the same address Find searches; later saves
            // overwrite its data.
            if (row == null)
            {
                row = new CustomConfig
                {
                    Category = Category,
                    Profile = String.Empty,
                    Key = Key,
                    SubKey = String.Empty,
                    Format = "json",
                };
            }
            row.Data = System.Text.Encoding.UTF8.GetBytes(ToJson(list));
            row.CommitChanges();
        }

        static CustomConfig Find()
        {
            // If several records match, the first one is used.
            List<CustomConfig> rows = CustomConfig.Get(Category, String.Empty, Key, String.Empty);
            return rows.Count > 0 ? rows[0] : null;
        }

        static string Clean(string value)
        {
            if (String.IsNullOrWhiteSpace(value)) return String.Empty;
            // Разделители заметки и переводы строк в имени заменяются пробелом.
            string text = value.Replace("|", " ").Replace(",", " ")
                .Replace("\r", " ").Replace("\n", " ").Trim();
            while (text.Contains("  ")) text = text.Replace("  ", " ");
            // Runs of spaces were collapsed above, so '  No | onion,\ngarlic ' has become 'No
            // onion garlic'. Only names over MaxNameLength are cut.
            if (text.Length <= MaxNameLength) return text;
            return text.Substring(0, MaxNameLength).Trim();
        }
    }
}
