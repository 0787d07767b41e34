using Warehouse.Data;

namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Сторона экрана кухни, не зависящая от GUI: чтение строк, отбор по группам станции
    /// и запись готовности.
    /// </summary>
    public static class KdsService
    {
        /// <summary>
        /// Читает ленту по настройкам монитора: выбранные источники, группы по префиксам,
        /// родительские строки комбо, потолок фастфуда в часах.
        /// </summary>
        public static List<KdsTicket> Load(KdsSettings settings)
        {
            // Normalizing first means a null or out-of-range settings object still gives a valid
            // query and prefix list.
            settings = KdsSettings.Normalize(settings);
            IReadOnlyList<string> prefixes = KdsStation.ParsePrefixes(settings.Groups);
            return KdsBoard.Group(ForStation(
                BusinessDomain.DataAccessProvider.GetKdsRows(settings.IncludesRestaurant, settings.IncludesFastFood,
                    settings.FastFoodHours, settings.LocationGroupId), prefixes, settings.ShowPrepared));
        }

        /// <summary>
        /// Оставляет на мониторе позиции станции и родителя комбо, даже если родитель вне
        /// станции. Такой родитель становится только заголовком, а не кнопкой готовности.
        /// </summary>
        public static List<KdsRow> ForStation(IEnumerable<KdsRow> rows, IReadOnlyCollection<string> prefixes, bool showPrepared)
        {
            // The input is materialized once because it is scanned several times below.
            List<KdsRow> all = rows == null ? new List<KdsRow>() : rows.ToList();
            HashSet<KdsRow> kept = new HashSet<KdsRow>(all.Where(r => KdsStation.Matches(r.GroupCode, prefixes)));
            Dictionary<string, KdsRow> byId = new Dictionary<string, KdsRow>();
            // The key combines oper type and detail id, since detail ids can repeat across
            // restaurant and fast-food sources. When a key repeats, the last row wins.
            foreach (KdsRow row in all) byId[row.OperType + ":" + row.DetailId] = row;
            // The ToList copy is needed because the loop adds parents to kept while the query over
            // kept is running.
            foreach (KdsRow component in all.Where(r => r.ParentDetailId != 0 && kept.Contains(r)).ToList())
            {
                KdsRow parent;
                if (byId.TryGetValue(component.OperType + ":" + component.ParentDetailId, out parent) && !kept.Contains(parent))
                {
                    // This sets a flag on the caller's row object; KdsBoard.ToLine then treats
                    // that row as prepared and not markable.
                    parent.HeaderOnly = true;
                    kept.Add(parent);
                }
            }
            return all.Where(r =>
            {
                if (!kept.Contains(r)) return false;
                if (showPrepared) return true;
                if (!r.HeaderOnly) return !r.Prepared;
                // Заголовок комбо остается, пока в нем есть хоть один неготовый ингредиент этой станции.
                return all.Any(c => c.OperType == r.OperType && c.ParentDetailId == r.DetailId
                    && kept.Contains(c) && !c.Prepared);
            }).ToList();
        }

        /// <summary>
        /// Отмечает позиции готовыми от имени вошедшего пользователя.
        /// </summary>
        public static KdsMarkResult Mark(int operType, IList<long> detailIds, bool prepared)
        {
            // With nobody logged in, the user id passed on is 0.
            return Mark(operType, detailIds, prepared, BusinessDomain.LoggedUser?.Id ?? 0);
        }

        /// <summary>
        /// Отмечает позиции готовыми или снимает отметку от имени указанного пользователя.
        /// </summary>
        public static KdsMarkResult Mark(int operType, IList<long> detailIds, bool prepared, long userId)
        {
            return BusinessDomain.DataAccessProvider.MarkKdsLines(operType, detailIds, prepared, userId);
        }
    }
}
