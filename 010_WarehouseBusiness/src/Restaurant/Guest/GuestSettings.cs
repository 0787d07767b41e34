using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>Guest-ordering settings; persisted per salon (table group) as one custom-config JSON blob.</summary>
    public sealed class GuestSettings
    {
        /// <summary>
        /// Line breaks are flattened to spaces before this cap applies, so the limit counts
        /// characters of the single-line message.
        /// </summary>
        public const int MaxWelcomeLength = 200;
        public const int MinRefreshSeconds = 5;
        public const int MaxRefreshSeconds = 60;

        /// <summary>Cap on the number of menu groups kept.</summary>
        public const int MaxMenuGroups = 200;

        /// <summary>Theme names the guest page accepts. Anything else falls back to the default.</summary>
        public static readonly string[] Themes = { "dark", "light", "auto" };
        /// <summary>
        /// Must be one of Themes, because Normalize falls back to it for any unrecognised theme.
        /// </summary>
        public const string DefaultTheme = "dark";

        /// <summary>
        /// Defaults to false, so a salon that never saved settings keeps guest ordering off.
        /// </summary>
        public bool Enabled { get; set; }
        public bool AllowOrdering { get; set; } = true;
        public bool AllowCall { get; set; } = true;
        public bool AllowBill { get; set; } = true;

        /// <summary>Optional message shown at the top of the guest page.</summary>
        public string Welcome { get; set; } = string.Empty;

        /// <summary>Refresh interval, seconds.</summary>
        public int RefreshSeconds { get; set; } = 10;

        /// <summary>Stock location where guest orders are booked.</summary>
        public long StockLocationId { get; set; } = 0L;

        /// <summary>Payment gateway offered to guests. Empty = none.</summary>
        public string PaymentGateway { get; set; } = string.Empty;

        /// <summary>dark | light | auto</summary>
        public string Theme { get; set; } = DefaultTheme;

        /// <summary>When set, guests must pair with the table's code first.</summary>
        public bool RequirePairCode { get; set; }

        /// <summary>When set, guest requests are accepted only from the allowed networks.</summary>
        public bool VenueNetworkOnly { get; set; }

        /// <summary>Client networks (CIDRs) allowed when <see cref="VenueNetworkOnly"/> is set.</summary>
        public string AllowedIps { get; set; } = string.Empty;

        /// <summary>Product groups offered to guests. Empty = the whole menu.</summary>
        public List<long> MenuGroupIds { get; set; } = new List<long>();

        /// <summary>Clamps every value into its legal range and drops garbage.</summary>
        public static GuestSettings Normalize(GuestSettings source)
        {
            // A null source normalizes to plain defaults, so callers can pass whatever they loaded
            // without checking it first.
            GuestSettings s = source ?? new GuestSettings();
            // Theme is trimmed and lowercased before the lookup, so " Light " is kept as "light"
            // and not replaced by the default.
            string theme = (s.Theme ?? string.Empty).Trim().ToLowerInvariant();
            // Builds a new instance rather than editing the source, so the caller's object stays
            // untouched.
            return new GuestSettings
            {
                Enabled = s.Enabled,
                AllowOrdering = s.AllowOrdering,
                AllowCall = s.AllowCall,
                AllowBill = s.AllowBill,
                StockLocationId = Math.Max(0L, s.StockLocationId),
                Welcome = CleanWelcome(s.Welcome),
                RefreshSeconds = Math.Clamp(s.RefreshSeconds, MinRefreshSeconds, MaxRefreshSeconds),
                PaymentGateway = s.PaymentGateway ?? string.Empty,
                Theme = Array.IndexOf(Themes, theme) >= 0 ? theme : DefaultTheme,
                RequirePairCode = s.RequirePairCode,
                VenueNetworkOnly = s.VenueNetworkOnly,
                AllowedIps = (s.AllowedIps ?? string.Empty).Trim(),
                MenuGroupIds = (s.MenuGroupIds ?? new List<long>())
                    .Where(id => id > 0)
                    .Distinct()
                    .OrderBy(id => id)
                    .Take(MaxMenuGroups)
                    .ToList(),
            };
        }

        /// <summary>
        /// Null, empty or whitespace-only input becomes an empty string, never null.
        /// </summary>
        static string CleanWelcome(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            // CR and LF are replaced separately, so "a\r\nb" becomes "a  b" with two spaces. Trim
            // runs before the length check, so surrounding blanks do not count toward the cap.
            string text = value.Replace("\r", " ").Replace("\n", " ").Trim();
            // A 250-character message is cut to its first 200 characters, then trailing blanks
            // left by the cut are removed.
            return text.Length <= MaxWelcomeLength ? text : text.Substring(0, MaxWelcomeLength).TrimEnd();
        }

        public string ToJson()
        {
            // Serializes as-is. Store.Save normalizes before calling this, so persisted blobs are
            // already clamped.
            return System.Text.Json.JsonSerializer.Serialize(this);
        }

        public static GuestSettings FromJson(string json)
        {
            // Blank JSON gives raw defaults without Normalize; the defaults are already inside
            // every range.
            if (string.IsNullOrWhiteSpace(json))
                return new GuestSettings();

            try
            {
                // A literal "null" document deserializes to null, and Normalize turns that into
                // defaults.
                return Normalize(System.Text.Json.JsonSerializer.Deserialize<GuestSettings>(json));
            }
            catch (System.Text.Json.JsonException)
            {
                // Only malformed JSON is caught; a corrupt blob silently reverts the salon to
                // disabled defaults.
                return new GuestSettings();
            }
        }
    }
}
