/*
 * Guest settings are stored as UTF-8 JSON bytes in one CustomConfig row per salon. The row is
 * keyed by category "restaurant", a "salon:{id}" profile, key "guest" and an empty sub-key. Load
 * and Save both find the row through Find, which queries that same key set. Save normalizes before
 * writing, and Load normalizes again through FromJson, so out-of-range values are clamped on both
 * paths.
 */
using System.Collections.Generic;
using System.Text;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// Reads and writes guest settings onto CustomConfig, one row per salon.
    /// </summary>
    public static class GuestSettingsStore
    {
        public const string Category = "restaurant";
        public const string Key = "guest";

        /// <summary>Settings are per salon, not venue-wide.</summary>
        public static string ProfileFor(long groupId)
        {
            // For example, group 12 gives "salon:12". Find and Save both depend on this exact
            // string, so changing the format leaves existing rows unreachable.
            return $"salon:{groupId}";
        }

        /// <summary>A group the user never saved simply gets the safe, disabled defaults.</summary>
        public static GuestSettings Load(long groupId)
        {
            // A group id of zero or below skips the lookup, and Normalize(null) returns the plain
            // defaults, where Enabled is false.
            CustomConfig config = groupId > 0 ? Find(groupId) : null;
            if (config?.Data == null)
                return GuestSettings.Normalize(null);

            return GuestSettings.FromJson(Encoding.UTF8.GetString(config.Data));
        }

        public static void Save(long groupId, GuestSettings settings)
        {
            CustomConfig config = Find(groupId);
            // Only a new row gets its key fields; an existing row keeps its keys and just has Data
            // replaced.
            if (config == null)
            {
                config = new CustomConfig();
                config.Category = Category;
                config.Profile = ProfileFor(groupId);
                config.Key = Key;
                config.SubKey = string.Empty;
                config.Format = "json";
            }

            config.Data = Encoding.UTF8.GetBytes(GuestSettings.Normalize(settings).ToJson());
            config.CommitChanges();
        }

        static CustomConfig Find(long groupId)
        {
            List<CustomConfig> all = CustomConfig.Get(Category, ProfileFor(groupId), Key, string.Empty, null, false);
            // If several rows share the key, the first returned row is the one read and
            // overwritten.
            return all.Count > 0 ? all[0] : null;
        }
    }
}
