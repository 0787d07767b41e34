namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Отбор позиций для станции кухни по префиксам кода группы.
    /// </summary>
    public static class KdsStation
    {
        /// <summary>
        /// Разбирает префиксы через запятую: «710», «701,711».
        /// Пустое значение — без фильтра.
        /// </summary>
        public static IReadOnlyList<string> ParsePrefixes(string csv)
        {
            // An empty array means no filter, see Matches.
            if (String.IsNullOrWhiteSpace(csv)) return Array.Empty<string>();
            // Matching is ordinal and case-sensitive here, unlike
            // RestaurantModifiers.ParsePrefixes, which ignores case.
            return csv.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).Distinct(StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Пустой список — без фильтра; иначе код группы должен начинаться с одного из префиксов.
        /// </summary>
        public static bool Matches(string groupCode, IReadOnlyCollection<string> prefixes)
        {
            if (prefixes == null || prefixes.Count == 0) return true;
            // Once a filter is set, rows with no group code never match.
            if (String.IsNullOrEmpty(groupCode)) return false;
            return prefixes.Any(prefix => groupCode.StartsWith(prefix, StringComparison.Ordinal));
        }
    }
}
