using System.Collections.Generic;
using Warehouse.Business;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// A user's access to a sync group.
    /// </summary>
    public class AccessDescription
    {
        public string UserName { get; set; }

        public GroupAccessLevel Level { get; set; }

        /// <summary>
        /// The access levels a user can be given, each with its shown name.
        /// </summary>
        public static IEnumerable<KeyValuePair<GroupAccessLevel, string>> GetAllAccessLevels()
        {
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.Administrator, Translator.GetString("Administrator"));
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.Manager, Translator.GetString("Manager"));
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.ReadWrite, Translator.GetString("Read and write"));
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.ReadOnly, Translator.GetString("Read only"));
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.LocalDataOnly, Translator.GetString("Local data only"));
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.ReadOnlyLocalDataOnly, Translator.GetString("Local data, read only"));
            yield return new KeyValuePair<GroupAccessLevel, string>(GroupAccessLevel.NoAccess, Translator.GetString("No access"));
        }
    }
}
