/*
 * Keeps one saved report query per report class for the current user, on the shared XmlEntityBase
 * storage with database category "reportqueries". Existing data can also be read from an XML file
 * in the user's app-data folder through GetAllObjectsFromXml. Callers set ClassName and Query,
 * commit, and later look the query up by class through TryGetByClass. Committing deletes every
 * other entry of the same class, so a lookup finds at most the entry committed last. The cache,
 * locks, debouncer and last user id are static, so all instances share them.
 */
using System.Linq;

namespace Warehouse.Business.Entities
{
    public class ReportQueryStateLegacy : XmlEntityBase<ReportQueryStateLegacy>
    {
        public ReportQueryStateLegacy() { }

        private const string ClassNameField = "ReportQueryClass";
        private const string QueryField = "ReportQueryValue";

        [Data.DbColumn(ClassNameField)]
        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                // Skipping an equal value leaves isDirty as it was, so assigning the same class
                // name does not flag the entity for saving.
                if (className == value)
                    return;
                className = value;
                isDirty = true;
            }
        }

        [Data.DbColumn(QueryField)]
        public Data.DataQuery Query
        {
            get
            {
                return query;
            }
            set
            {
                // == compares DataQuery references unless that type overloads it, so a different
                // instance with equal contents still sets isDirty.
                if (query == value)
                    return;
                query = value;
                isDirty = true;
            }
        }

        public override ReportQueryStateLegacy CommitChanges()
        {
            base.CommitChanges();
            // After the base commit, every other entry of the current user with this class name is
            // removed; e.g. if ids 3 and 7 share a class and 7 commits, 3 is deleted. ToArray
            // takes a snapshot first, so the deletions do not change the sequence while it is
            // being enumerated.
            foreach (var entity in staticEntity
                .GetAllEntities(filterCurrentUser: true)
                .Where(e => e.className == className)
                .ToArray())
            {
                if (entity.id != id)
                    staticEntity.DeleteEntity(entity.id);
            }
            return this;
        }

        protected override string EntitiesFile => System.IO.Path.Combine(Data.StoragePaths.UserAppDataFolder, "reportqueries.xml");
        protected override ReportQueryStateLegacy[] EntityCache
        {
            get
            {
                // The lock serializes reading and replacing the static cache across threads.
                lock (entityCacheLock)
                    return GetEntityCache(entityCache);
            }
            set
            {
                lock (entityCacheLock)
                    entityCache = value;
            }
        }

        protected override object WriteLock => writeLock;
        protected override bool LazyCommit => true;
        protected override DebounceHelper CommitDebouncer { get => commitDebouncer; set => commitDebouncer = value; }

        /// <summary>
        /// A shared instance through which the static TryGetByClass and CommitChanges reach the
        /// base class's instance-level queries and deletes.
        /// </summary>
        readonly static ReportQueryStateLegacy staticEntity = new ReportQueryStateLegacy();
        readonly static object entityCacheLock = new object();
        readonly static object writeLock = new object();
        private static ReportQueryStateLegacy[] entityCache;

        protected override string DatabaseCategory => "reportqueries";
        protected override bool UserSpecific => true;
        private static long? lastDatabaseUserId;
        protected override long? LastDatabaseUserId { get => lastDatabaseUserId; set => lastDatabaseUserId = value; }
        private static DebounceHelper commitDebouncer;

        private string className = string.Empty;
        private Data.DataQuery query;
        protected override ReportQueryStateLegacy[] GetAllObjectsFromXml()
        {
            // The file holds a dictionary from class name to query, and each pair becomes one
            // entity. When the read yields null, an empty array is returned instead.
            var query = Data.DataProvider
                .GetObjectFromXML<Data.SerializableDictionary<string, Data.DataQuery>>(writeLock, EntitiesFile);
            return query?.Select(p => new ReportQueryStateLegacy{ ClassName = p.Key, Query = p.Value }).ToArray() ?? System.Array.Empty<ReportQueryStateLegacy>();
        }

        public static bool TryGetByClass(string queryClass, out Data.DataQuery queryState)
        {
            var state = staticEntity
                .GetAllEntities(filterCurrentUser: true)
                .FirstOrDefault(s => s.className == queryClass);
            if (state != null)
            {
                queryState = state.Query;
                return true;
            }
            // The out value must be assigned on every path, so a miss gives null together with
            // false.
            queryState = null;
            return false;
        }
    }
}
