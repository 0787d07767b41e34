using System.Text.Json;
using System.Text.Json.Serialization;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Настройки одного рабочего места экрана кухни: группы, источники, пороги времени
    /// и монитор.
    /// </summary>
    public sealed class KdsSettings
    {
        /// <summary>
        /// Any value of Mode other than these three is normalized to restaurant.
        /// </summary>
        public const string ModeRestaurant = "restaurant";
        public const string ModeFastFood = "fastfood";
        public const string ModeBoth = "both";

        /// <summary>Имя рабочего места, не длиннее 50 символов.</summary>
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// Префиксы групп через запятую: «710», «701,711».
        /// Пустое поле — без фильтра.
        /// </summary>
        public string Groups { get; set; } = String.Empty;

        public long LocationGroupId { get; set; }

        /// <summary>Источник строк: ресторан, фастфуд или оба.</summary>
        public string Mode { get; set; } = ModeRestaurant;

        /// <summary>Период обновления, секунды — от 5 до 120.</summary>
        public int RefreshSeconds { get; set; } = 10;

        /// <summary>Порог «желтым», минуты.</summary>
        public int WarnMinutes { get; set; } = 5;

        /// <summary>Порог «красным», минуты: при нормализации поднимается над порогом желтого.</summary>
        public int LateMinutes { get; set; } = 10;

        public bool Sound { get; set; } = true;

        /// <summary>Показывать и уже готовые позиции.</summary>
        public bool ShowPrepared { get; set; }

        /// <summary>Заказы фастфуда не старше этого числа часов.</summary>
        public int FastFoodHours { get; set; } = 8;

        /// <summary>Индекс монитора или -1.</summary>
        public int Monitor { get; set; } = -1;

        [JsonIgnore]
        public bool IncludesRestaurant { get { return Mode != ModeFastFood; } }

        [JsonIgnore]
        public bool IncludesFastFood { get { return Mode == ModeFastFood || Mode == ModeBoth; } }

        /// <summary>
        /// Приводит настройки к допустимым значениям: имя обрезается, группы — в каноническую форму,
        /// числа — в пределы.
        /// </summary>
        public static KdsSettings Normalize(KdsSettings source)
        {
            // A new object is always returned, so the caller's instance is never changed.
            KdsSettings value = source ?? new KdsSettings();
            string name = (value.Name ?? String.Empty).Trim();
            KdsSettings result = new KdsSettings
            {
                Name = name.Length > 50 ? name.Substring(0, 50) : name,
                Groups = String.Join(",", KdsStation.ParsePrefixes(value.Groups)),
                LocationGroupId = Math.Max(0L, value.LocationGroupId),
                Mode = value.Mode == ModeFastFood || value.Mode == ModeBoth ? value.Mode : ModeRestaurant,
                RefreshSeconds = Math.Clamp(value.RefreshSeconds, 5, 120),
                WarnMinutes = Math.Clamp(value.WarnMinutes, 1, 240),
                Sound = value.Sound,
                ShowPrepared = value.ShowPrepared,
                FastFoodHours = Math.Clamp(value.FastFoodHours, 1, 48),
                Monitor = Math.Max(-1, value.Monitor),
            };
            // Late is computed after Warn has been clamped so that it ends above it, for example
            // Warn 5 and Late 3 become Late 6. The upper bound of 480 stays above the largest
            // Warn, which is 240.
            result.LateMinutes = Math.Clamp(Math.Max(value.LateMinutes, result.WarnMinutes + 1), 2, 480);
            return result;
        }

        public string ToJson()
        {
            // Serializes without normalizing; Save normalizes before calling this.
            return JsonSerializer.Serialize(this);
        }

        public static KdsSettings FromJson(string json)
        {
            if (String.IsNullOrWhiteSpace(json)) return new KdsSettings();
            try
            {
                // Deserializing the literal "null" gives null, and Normalize turns that into
                // defaults. Only JsonException is caught; any other exception propagates.
                return Normalize(JsonSerializer.Deserialize<KdsSettings>(json));
            }
            catch (JsonException)
            {
                return new KdsSettings();
            }
        }
    }

    /// <summary>
    /// Хранит настройки экрана кухни по рабочим местам: профиль — имя рабочего места.
    /// </summary>
    public static class KdsSettingsStore
    {
        const string Category = "kds";

        public static bool Exists(string terminal)
        {
            // A null or empty terminal never matches a stored profile.
            return !String.IsNullOrEmpty(terminal) && Find(terminal) != null;
        }

        public static KdsSettings Load(string terminal)
        {
            if (String.IsNullOrEmpty(terminal)) return new KdsSettings();
            CustomConfig row = Find(terminal);
            return row?.Data != null
                ? KdsSettings.FromJson(System.Text.Encoding.UTF8.GetString(row.Data))
                : new KdsSettings();
        }

        /// <summary>
        /// Сохраняет нормализованные настройки рабочего места.
        /// </summary>
        public static void Save(string terminal, KdsSettings settings)
        {
            // Assumes a non-empty terminal, unlike Load; a row that is found gets overwritten in
            // place.
            CustomConfig row = Find(terminal);
            if (row == null)
            {
                row = new CustomConfig
                {
                    Category = Category,
                    Profile = terminal,
                    Key = String.Empty,
                    SubKey = String.Empty,
                    Format = "json",
                };
            }
            row.Data = System.Text.Encoding.UTF8.GetBytes(KdsSettings.Normalize(settings).ToJson());
            row.CommitChanges();
        }

        static CustomConfig Find(string terminal)
        {
            List<CustomConfig> rows = CustomConfig.Get(Category, terminal, String.Empty, String.Empty);
            // When several rows match, the first one is used.
            return rows.Count > 0 ? rows[0] : null;
        }
    }
}
