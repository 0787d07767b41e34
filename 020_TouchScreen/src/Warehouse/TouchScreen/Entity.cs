/*
 * Stores the touch-screen layout records and supplies the storage settings that the generic
 * EntityBase uses to load, cache and commit them. Each record has a type string, an optional
 * parent record, a grid position and a size. Every static helper reads the records through Get,
 * which calls the base class via one shared instance. Records loaded from storage are filtered by,
 * or stamped with, the configured database name, so each database sees only its own layout. The
 * location helpers walk parent links up or down, CommitWarehouseTransfers turns the
 * warehouse-to-group mapping into transfer documents for short stock, and the cleanup routines
 * delete records whose parent chain is broken or whose grid cells collide.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Widgets;
using Warehouse.Business.Geometry;

namespace Warehouse.TouchScreen
{
    public class Entity : EntityBase<Entity>
    {
        #region Constants

        /// <summary>
        /// Default width and height for the three kinds of items grid, followed by the largest size
        /// a grid may take.
        /// </summary>
        public const int ITEMS_GRID_DEF_WIDTH = 5;
        public const int ITEMS_GRID_DEF_HEIGHT = 6;

        public const int ITEMS_AUTO_GRID_DEF_WIDTH = 4;
        public const int ITEMS_AUTO_GRID_DEF_HEIGHT = 3;

        public const int ITEMS_FROZEN_GRID_DEF_WIDTH = 1;
        public const int ITEMS_FROZEN_GRID_DEF_HEIGHT = 1;

        /// <summary>
        /// Upper bounds for a grid's width and height, 20 by 15.
        /// </summary>
        public const int ITEMS_GRID_MAX_WIDTH = 20;
        public const int ITEMS_GRID_MAX_HEIGHT = 15;

        #endregion

        #region Properties

        /// <summary>
        /// Item group ids served by this record. CommitWarehouseTransfers maps each id to the
        /// EntityId of a top-level record of the warehouse type, so items in these groups are
        /// transferred from that record's location.
        /// </summary>
        long[] _groupIds;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long[] GroupIds
        {
            get { return _groupIds; }
            set
            {
                // Arrays are compared by reference here. Assigning a new array with the same
                // contents still raises the change notification, while editing the current array
                // in place raises none.
                if (_groupIds == value)
                    return;
                _groupIds = value;
                OnPropertyChanged(StringDecoder.Decode(-56703994));
            }
        }

        /// <summary>
        /// When set on a top-level warehouse record, CommitWarehouseTransfers uses it as the
        /// fallback source for items whose group has no mapping. If several records set it, the one
        /// enumerated last wins.
        /// </summary>
        bool _useAllGroups;
        /// <summary>
        /// With DefaultValueHandling.Ignore, false is left out of the JSON and restored as false
        /// when read back.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool UseAllGroups
        {
            get { return _useAllGroups; }
            set
            {
                if (_useAllGroups == value)
                    return;
                _useAllGroups = value;
                OnPropertyChanged(StringDecoder.Decode(-56703977));
            }
        }

        bool _isDisabled;
        /// <summary>Whether the button is switched off in the layout: only an administrator still uses it.</summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (_isDisabled == value)
                    return;
                _isDisabled = value;
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        /// <summary>The button's name in other languages, by locale.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public KeyValuePair<string, string>[] NameLocalizations { get; set; }

        int[] _reportIds;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int[] ReportIds
        {
            get { return _reportIds; }
            set
            {
                if (_reportIds == value)
                    return;
                _reportIds = value;
                OnPropertyChanged(StringDecoder.Decode(-56719479));
            }
        }

        /// <summary>
        /// Compared with the == operator of WidgetPosition; a default value is left out of the
        /// JSON.
        /// </summary>
        WidgetPosition _position;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public WidgetPosition Position
        {
            get { return _position; }
            set
            {
                if (_position == value)
                    return;
                _position = value;
                OnPropertyChanged(StringDecoder.Decode(-56703900));
            }
        }

        #endregion

        #region EntityBase implementation

        /// <summary>
        /// The file under the user's application data folder that the base class uses for these
        /// records.
        /// </summary>
        protected override string EntitiesFile
        {
            get { return System.IO.Path.Combine(StoragePaths.UserAppDataFolder, StringDecoder.Decode(-56703883)); }
        }

        /// <summary>
        /// Guards the static cache and its refresh time together, so a reader never sees a new
        /// array paired with an old time.
        /// </summary>
        static readonly object syncRoot = new object();

        /// <summary>
        /// Both fields are static, so every Entity instance, StaticEntity included, shares one
        /// cache. The base helper GetEntityCache decides whether the stored array is still usable,
        /// given its time.
        /// </summary>
        static Entity[] _entityCache;
        static DateTime? _entitiesCacheLastUpdate;
        protected override Entity[] EntityCache
        {
            get { lock (syncRoot) { return GetEntityCache(_entityCache, _entitiesCacheLastUpdate); } }
            // Storing a cache also sets its next refresh time, computed by the base helper from
            // the value 100000.
            set { lock (syncRoot) { _entityCache = value; _entitiesCacheLastUpdate = GetNextCacheRefresh(100000); } }
        }

        /// <summary>
        /// A separate lock for writes, handed to the base class; it is distinct from the cache
        /// lock.
        /// </summary>
        static readonly object writeLock = new object();
        protected override object WriteLock { get { return writeLock; } }

        protected override bool LazyCommit
        {
            get { return true; }
        }

        /// <summary>
        /// Static, so one debouncer is shared by every Entity instance.
        /// </summary>
        private static DebounceHelper commitDebouncer;
        protected override Business.DebounceHelper CommitDebouncer { get { return commitDebouncer; } set { commitDebouncer = value; } }

        /// <summary>
        /// The database a record belongs to. It is set from the configuration on commit and on
        /// loading from the database. Records from the local file are kept only when it matches the
        /// configured database.
        /// </summary>
        string databaseName;
        [JsonIgnore]
        public string DatabaseName
        {
            get { return databaseName; }
            set
            {
                if (databaseName == value)
                    return;
                databaseName = value;
                OnPropertyChanged(StringDecoder.Decode(-56703921));
            }
        }

        /// <summary>
        /// The same decoded category is passed to CustomConfig.GetAllProfiles in GetAllProfiles, so
        /// the profiles listed are those under this category.
        /// </summary>
        protected override string DatabaseCategory
        {
            get { return StringDecoder.Decode(-56703908); }
        }

        /// <summary>
        /// Static and shared. Besides serving the base class, it is the profile under which
        /// attachments are read, saved and deleted.
        /// </summary>
        static string databaseProfile = string.Empty;

        [JsonIgnore]
        public override string DatabaseProfile
        {
            get { return databaseProfile; }
            set { databaseProfile = value; }
        }

        static string lastDatabaseProfile = string.Empty;
        [JsonIgnore]
        protected override string LastDatabaseProfile
        {
            get { return lastDatabaseProfile; }
            set { lastDatabaseProfile = value; }
        }

        /// <summary>
        /// The instance the static helpers use to reach the base class's instance methods, such as
        /// GetAllEntities, DeleteEntity and FlushCache.
        /// </summary>
        static readonly Entity staticEntity = new Entity();

        public static Entity StaticEntity
        {
            get { return staticEntity; }
        }

        /// <summary>
        /// Stamps the configured database name before the base commit, so the record passes the
        /// database filters on later loads. The field is set directly, so no PropertyChanged is
        /// raised.
        /// </summary>
        public override Entity CommitChanges()
        {
            databaseName = BusinessDomain.AppConfiguration.DbDatabase;
            return base.CommitChanges();
        }

        /// <summary>
        /// Drops null entries and records stamped with another database. For example, with the
        /// configured database "A", a record stamped "B" is not returned.
        /// </summary>
        protected override Entity[] GetAllObjectsFromXml()
        {
            string database = BusinessDomain.AppConfiguration.DbDatabase;
            return base.GetAllObjectsFromXml().Where(e => e != null && e.databaseName == database).ToArray();
        }
        /// <summary>
        /// Only records of the configured database go to the database. Elements must be non-null,
        /// as each one's name is read directly.
        /// </summary>
        protected override Entity[] PrepareToDatabase(Entity[] entities)
        {
            string database = BusinessDomain.AppConfiguration.DbDatabase;
            return entities.Where(e => e.databaseName == database).ToArray();
        }
        /// <summary>
        /// Skips null entries and stamps each remaining record with the configured database name.
        /// The same instances are changed and returned, so they then pass the filters above.
        /// </summary>
        protected override Entity[] PrepareFromDatabase(Entity[] entities)
        {
            string database = BusinessDomain.AppConfiguration.DbDatabase;
            return entities
                .Where(e => e != null)
                .Select(e => { e.databaseName = database; return e; })
                .ToArray();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The clone flag is passed straight to GetAllEntities. The cleanup routines pass false, so
        /// they work on the records the base class holds.
        /// </summary>
        public static IEnumerable<Entity> Get(bool clone = true)
        {
            return StaticEntity.GetAllEntities(clone);
        }

        /// <summary>
        /// Loads the entities first and discards the result. The profile names come from
        /// CustomConfig under the same category string that DatabaseCategory returns.
        /// </summary>
        public static string[] GetAllProfiles()
        {
            StaticEntity.GetAllEntities(false);
            return CustomConfig.GetAllProfiles(StringDecoder.Decode(-56703908));
        }

        /// <summary>What a layout profile's name may be: a file's name, as the profile is exported to a file of that name.</summary>
        public const string ProfileFilenameRegularExpression = @"^[^\\/:*?""<>|]+$";

        /// <summary>The entity's attachment, or a new one under its key when it has none.</summary>
        public static CustomConfig GetOrNewAttachment(long entityId)
        {
            // The key is a decoded prefix followed by the id, written in the invariant culture.
            // For example, id 42 always yields the prefix plus "42", whatever the current culture.
            string key = StringDecoder.Decode(-56703859) + entityId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A new CustomConfig is not stored here; the caller must pass it to SaveAttachment.
            return GetAttachment(key) ?? new CustomConfig { Key = key };
        }

        /// <summary>The attachment (an icon kept in the database) stored under the key.</summary>
        public static CustomConfig GetAttachment(string key)
        {
            // Looks up the attachment under the current static profile and returns the first
            // match, or null when none exists.
            return CustomConfig.Get(StringDecoder.Decode(-56703822), databaseProfile, key).FirstOrDefault();
        }

        public static void SaveAttachment(CustomConfig attachment)
        {
            // Category and profile are overwritten before commit. An attachment read under another
            // profile is therefore saved into the current one.
            attachment.Category = StringDecoder.Decode(-56703822);
            attachment.Profile = databaseProfile;
            attachment.CommitChanges();
        }

        public static void DeleteAttachment(long entityId)
        {
            // The key is built exactly as in GetOrNewAttachment, so both address the same stored
            // row.
            CustomConfig.Delete(StringDecoder.Decode(-56703822), databaseProfile, StringDecoder.Decode(-56703859) + entityId.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static void CreateProfile(string profile)
        {
            StaticEntity.CreateNewProfile(profile);
        }

        /// <summary>
        /// Removes the profile's layout through the base class, then calls CustomConfig.Delete for
        /// the attachment category and that profile with no key.
        /// </summary>
        public static void DeleteProfile(string profile)
        {
            StaticEntity.DeleteExistingProfile(profile);
            CustomConfig.Delete(StringDecoder.Decode(-56703822), profile);
        }

        /// <summary>
        /// Deletes the record, then the attachment keyed by the same number under the current
        /// profile.
        /// </summary>
        public static void Delete(long id)
        {
            StaticEntity.DeleteEntity(id);
            DeleteAttachment(id);
        }

        public static void Flush()
        {
            StaticEntity.FlushCache();
        }

        /// <summary>
        /// Writes one formatted row per entity, each built from that entity's ToString.
        /// </summary>
        public static string ToString(Entity[] entities)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var row in entities)
                builder.AppendFormat(StringDecoder.Decode(-56703846), row, Environment.NewLine);
            return builder.ToString();
        }

        /// <summary>
        /// Fields that are absent contribute empty strings, so the format shows only what is set.
        /// Color components are masked to their low byte, so a component holding -1 prints as 255.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                StringDecoder.Decode(-56703771),
                Id, EntityId, Type,
                ParentEntityId.HasValue ? string.Format(StringDecoder.Decode(-56703736), ParentEntityId) : string.Empty,
                Name != null ? string.Concat(StringDecoder.Decode(-56703637), Name, StringDecoder.Decode(-56703622)) : string.Empty,
                X.HasValue ? string.Format(StringDecoder.Decode(-56703678), X) : string.Empty,
                Y.HasValue ? string.Format(StringDecoder.Decode(-56703662), Y) : string.Empty,
                Width.HasValue ? string.Format(StringDecoder.Decode(-56703582), Width) : string.Empty,
                Height.HasValue ? string.Format(StringDecoder.Decode(-56703562), Height) : string.Empty,
                Order.HasValue ? string.Format(StringDecoder.Decode(-56703607), Order) : string.Empty,
                Icon != null ? string.Concat(StringDecoder.Decode(-56703587), Icon, StringDecoder.Decode(-56703622)) : string.Empty,
                Color.HasValue ? string.Format(StringDecoder.Decode(-56703501), Color.Value.Red & 0xFF, Color.Value.Green & 0xFF, Color.Value.Blue & 0xFF) : string.Empty);
        }

        /// <summary>
        /// Starts from the record of the given location, matching either of the two decoded
        /// location types. It then climbs parent links, accepting only records of the second type.
        /// With no starting record the input id is returned. When a parent id has no matching
        /// record, that parent id is returned. For example, location 7 with parent 3, where 3 has
        /// no record, yields 3.
        /// </summary>
        public static long GetRootLocation(long locationId)
        {
            var entity = Get().FirstOrDefault(e => e.EntityId == locationId && (e.Type == StringDecoder.Decode(-56719534) || e.Type == StringDecoder.Decode(-56719453)));
            if (entity == null)
                return locationId;

            while (entity.ParentEntityId.HasValue)
            {
                long parentId = entity.ParentEntityId.Value;
                entity = Get().FirstOrDefault(e => e.EntityId == parentId && e.Type == StringDecoder.Decode(-56719453));
                if (entity == null)
                {
                    return parentId;
                }
            }

            return entity.EntityId;
        }

        /// <summary>
        /// The lock check applies only when the user has a locked location (id above 0) and the
        /// requested one differs. It rejects the location when climbing from it never reaches the
        /// locked location and no descendant of it is the locked location. Otherwise the decision
        /// is left to BusinessDomain.CanUseLocationInOperation. On rejection the warning is null.
        /// </summary>
        public static bool IsLocationAllowed(Operation operation, long locationId, out string error, out string warning)
        {
            if (BusinessDomain.LoggedInUser.LockedLocationId > 0
                && locationId != BusinessDomain.LoggedInUser.LockedLocationId
                && !IsLocationAllowed(locationId)
                && !IsItemGridAllowed(locationId))
            {
                error = Translator.GetString(StringDecoder.Decode(-56703527));
                warning = null;
                return false;
            }

            return BusinessDomain.CanUseLocationInOperation(operation, locationId, out error, out warning);
        }

        /// <summary>
        /// Climbs parent links from locId and returns true on reaching a record whose EntityId
        /// equals the locked location. For example, with locked location 3 and the chain 9, 5, 3,
        /// it returns true at 3. It returns false when the next id has no location record, which
        /// includes a null parent at the top, since null equals no EntityId.
        /// </summary>
        private static bool IsLocationAllowed(long locId)
        {
            long? id = locId;
            do
            {
                var it = Get().Where(e => e.EntityId == id && (e.Type == StringDecoder.Decode(-56719534) || e.Type == StringDecoder.Decode(-56719453))).ToArray();
                if (it.Length == 0)
                {
                    return false;
                }
                else if (it[0].EntityId == BusinessDomain.LoggedInUser.LockedLocationId)
                {
                    return true;
                }
                id = it[0].ParentEntityId;
            } while (true);
        }

        /// <summary>
        /// Searches downward. It returns true when locId is the locked location or when any child
        /// location record leads to it recursively. A record with no children yields false through
        /// Any.
        /// </summary>
        private static bool IsItemGridAllowed(long locId)
        {
            if (locId == BusinessDomain.LoggedInUser.LockedLocationId)
                return true;
            else
                return Get().Where(e => e.ParentEntityId == locId && (e.Type == StringDecoder.Decode(-56719534) || e.Type == StringDecoder.Decode(-56719453))).Any(x => IsItemGridAllowed(x.EntityId));
        }

        public static void CommitWarehouseTransfers<T>(Operation operation, System.ComponentModel.BindingList<T> details, bool autoProduce = true) where T : OperationDetail
        {
            // Maps item group ids to source warehouse ids, using top-level records of the
            // warehouse type. A group listed by two records ends up with the one enumerated later.
            Dictionary<long, long> itemLocations = new Dictionary<long, long>();
            long? defaultWarehouseId = null;
            foreach (var row in Get().Where(e => !e.ParentEntityId.HasValue && e.Type == StringDecoder.Decode(-56698871)))
            {
                if (row.UseAllGroups)
                {
                    defaultWarehouseId = row.EntityId;
                }
                else if (row.GroupIds != null)
                {
                    foreach (var g in row.GroupIds)
                        itemLocations[g] = row.EntityId;
                }
            }
            // With no mapping and no fallback the method returns here, which also skips the
            // auto-production step at the end.
            if (itemLocations.Count == 0 && !defaultWarehouseId.HasValue)
                return;

            Dictionary<long, List<TransferDetail>> docDetails = new Dictionary<long, List<TransferDetail>>();
            var priceGroup = operation.GetPriceGroup();
            foreach (var detail in details)
            {
                Item item = Item.Cache.GetById(detail.ItemId);
                // Unknown items and non-inventory items need no stock, so they get no transfer.
                if (item == null || item.IsNonInventory)
                    continue;

                long locationId;
                if (!itemLocations.TryGetValue(item.GroupId, out locationId))
                {
                    if (defaultWarehouseId.HasValue)
                        locationId = defaultWarehouseId.Value;
                    else
                        continue;
                }

                // Availability is read at the operation's own location. Each detail line is
                // compared on its own.
                var availability = Item.GetAvailability(detail.ItemId, operation.LocationId);

                // Only the shortfall is transferred. For example, 10 needed with 4 available gives
                // a transfer of 6; with availability -2 and 5 needed it gives 7.
                if (availability >= detail.Quantity)
                {
                    continue;
                }
                else
                {
                    TransferDetail transferDetail = new TransferDetail();
                    // Lines whose ItemEvaluate returns false are dropped. Otherwise they are
                    // grouped per source location, so each source gets one document.
                    if (transferDetail.ItemEvaluate(item, priceGroup))
                    {
                        List<TransferDetail> docDetailsForLocation;
                        if (!docDetails.TryGetValue(locationId, out docDetailsForLocation))
                        {
                            docDetailsForLocation = new List<TransferDetail>();
                            docDetails[locationId] = docDetailsForLocation;
                        }

                        // Marks the line with the SubstractAvailability option.
                        transferDetail.Options |= OperationOption.SubstractAvailability;
                        transferDetail.Quantity = detail.Quantity - availability;
                        docDetailsForLocation.Add(transferDetail);
                    }
                }
            }

            var loggedInUserId = BusinessDomain.LoggedInUser.Id;
            string note, error = null;
            // Each source location yields one Transfer document into the operation's location,
            // under the operation's user and the logged-in user.
            foreach (var item in docDetails)
            {
                if (item.Value.Count == 0)
                    continue;

                Transfer doc = new Transfer()
                {
                    LocationId = item.Key,
                    TargetLocationId = operation.LocationId,
                    UserId = operation.UserId,
                    LoggedUserId = loggedInUserId,
                };
                foreach (var transferLine in item.Value)
                    doc.Details.Add(transferLine);
                doc.Note = Translator.GetString(StringDecoder.Decode(-56702356));

                // When the source location is refused with an error, not just a warning, the
                // document is still committed, but in the SynchronizeWithOtherWarehouses state.
                // The warning goes into note and is not used.
                if (!BusinessDomain.CanUseLocationInOperation(doc, item.Key, out note, out error) && error != null)
                    doc.SetState(OperationState.SynchronizeWithOtherWarehouses);

                doc.Commit();

                // After each commit, each operation line whose item appears in this transfer takes
                // its original purchase price from the first matching transfer line.
                foreach (var detail in details)
                {
                    var transferDetail = doc.Details.FirstOrDefault(e => e.ItemId == detail.ItemId);
                    if (transferDetail != null)
                    {
                        detail.OriginalPriceInEvaluate(transferDetail.GetItemPriceIn(Item.Cache.GetById(detail.ItemId)), null);
                    }
                }
            }

            // With auto-production on, productions run for the operation's location. Before each
            // production is committed, its material lines go through this method again with
            // autoProduce false, so that nested call transfers stock but starts no further
            // production.
            if (BusinessDomain.AppConfiguration.AutoProduction && autoProduce)
            {
                AutoProductionContext context = new AutoProductionContext(operation.LocationId);
                context.BeforeProductionCommit = prod => {
                    CommitWarehouseTransfers(prod as ComplexProduction, (prod as ComplexProduction).DetailsMat, false);
                };

                operation.AutomaticProduction(context);
            }
        }

        /// <summary>
        /// Runs the same orphan classification as RemoveAllOrphans over the records the base class
        /// holds, without cloning.
        /// </summary>
        public static void PrintAllOrphans()
        {
            var entities = Get(false).ToArray();
            var allParents = new Dictionary<long, Entity>();
            var orphans = new Dictionary<long, Entity>();
            foreach (var e in entities)
            {
                NoteOrphans(entities, allParents, orphans, e);
            }

            if (orphans.Count == 0)
                return;

            foreach (var o in orphans.OrderBy(e => e.Key))
            {
            }
        }

        /// <summary>
        /// Classifies every record and deletes the orphans in ascending id order, each with its
        /// attachment through Delete. It then removes overlapping grid records.
        /// </summary>
        public static void RemoveAllOrphans()
        {
            var entities = Get(false).ToArray();
            var allParents = new Dictionary<long, Entity>();
            var orphans = new Dictionary<long, Entity>();
            foreach (var e in entities)
            {
                NoteOrphans(entities, allParents, orphans, e);
            }

            if (orphans.Count == 0)
                return;

            foreach (var o in orphans.OrderBy(e => e.Key))
            {
                Delete(o.Key);
            }

            RemoveOverlappingEntities();
        }

        /// <summary>
        /// Covers only records that have a position and whose type is an item grid type or one of
        /// two other decoded types. Every cell a record covers is keyed by parent and coordinates.
        /// When a cell is already held by a different record, the earlier record is marked, so the
        /// one enumerated later wins. For example, A at (0,0), 2 wide, and B at (1,0), under the
        /// same parent, collide at (1,0), and A is deleted whole.
        /// </summary>
        public static void RemoveOverlappingEntities()
        {
            var entities = Get(false).ToArray();
            Dictionary<string, Entity> uniqueEntities = new Dictionary<string, Entity>();
            var duplicateEntities = new HashSet<long>();
            foreach (var e in entities)
            {
                if (!e.X.HasValue || !e.Y.HasValue)
                    continue;

                if (!Entity.Types.AllItemGridTypes.Contains(e.Type) && e.Type != StringDecoder.Decode(-56720123) && e.Type != StringDecoder.Decode(-56703260))
                    continue;

                // A missing size, or one below 1, counts as one cell.
                int width = Math.Max(e.Width ?? 1, 1), height = Math.Max(e.Height ?? 1, 1);
                for (int x = e.X.Value; x < e.X.Value + width; x++)
                    for (int y = e.Y.Value; y < e.Y.Value + height; y++)
                    {
                        string key = string.Format(StringDecoder.Decode(-56702389), e.ParentEntityId, x, y);
                        Entity taken;
                        // Records are compared by their own id, so a record never collides with
                        // itself across its own cells.
                        if (uniqueEntities.TryGetValue(key, out taken) && taken.id != e.id)
                            duplicateEntities.Add(taken.id);
                        uniqueEntities[key] = e;
                    }
            }

            foreach (var eid in duplicateEntities)
                Delete(eid);
        }

        /// <summary>
        /// Recursively sorts a record into parents (returns true) or orphans (returns false). A
        /// record with no parent is always accepted, and a record that is its own parent is always
        /// an orphan. Grid-like types find their parent by id, location-like types by EntityId. An
        /// unresolved parent is classified first; if it is accepted, control falls through to the
        /// final accept. Since the caller visits every record, some are classified more than once,
        /// and the dictionaries keep the latest entry per key.
        /// </summary>
        static bool NoteOrphans(Entity[] entities, Dictionary<long, Entity> parents, Dictionary<long, Entity> orphans, Entity entity)
        {
            if (!entity.ParentEntityId.HasValue)
            {
                // its a crumb
                parents[entity.id] = entity;
                return true;
            }

            long parentId = entity.ParentEntityId.Value;
            if (entity.id == parentId)
            {
                orphans[entity.id] = entity;
                return false;
            }
            else if (entity.Type.IsIn(new[] { StringDecoder.Decode(-56720123), StringDecoder.Decode(-56703260), }) || Entity.Types.AllItemGridTypes.Contains(entity.Type))
            {
                // A grid-like record is an orphan in three cases: its parent is already an orphan;
                // it is of one decoded type and another accepted record of that type shares its
                // parent; or it is of that type and its parent is a record of the other decoded
                // type that itself has a parent.
                if (orphans.ContainsKey(parentId)
                    || entity.Type == StringDecoder.Decode(-56703260) && parents.Any(p => p.Value.Type == StringDecoder.Decode(-56703260) && p.Value.ParentEntityId == parentId && p.Key != entity.id)
                    || entity.Type == StringDecoder.Decode(-56703260) && entities.Any(e => e.id == parentId && e.Type == StringDecoder.Decode(-56720123) && e.ParentEntityId.HasValue))
                {
                    orphans[entity.id] = entity;
                    return false;
                }
                else if (parents.ContainsKey(parentId))
                {
                    parents[entity.id] = entity;
                    return true;
                }
                else
                {
                    // parent not found in list of parents, look it up among all entities
                    var newParent = entities.FirstOrDefault(e => e.id == parentId);
                    // newParent == null: parent missing totally
                    if (newParent == null)
                    {
                        orphans[entity.id] = entity;
                        return false;
                    }
                    if (!NoteOrphans(entities, parents, orphans, newParent))
                    {
                        // parent found, but it is an orphan itself
                        orphans[entity.id] = entity;
                        return false;
                    }
                }
            }
            else if (entity.Type == StringDecoder.Decode(-56719534) || entity.Type == StringDecoder.Decode(-56719453) || entity.Type == StringDecoder.Decode(-56720096) || entity.Type == StringDecoder.Decode(-56698871))
            {
                // Location-like records look up their parent by EntityId among records already
                // sorted, then among all records.
                if (orphans.Any(p => p.Value.EntityId == parentId))
                {
                    orphans[entity.id] = entity;
                    return false;
                }
                else if (parents.Any(p => p.Value.EntityId == parentId))
                {
                    parents[entity.id] = entity;
                    return true;
                }
                else
                {
                    // parent not found in list of parents, look it up among all entities
                    var newParent = entities.FirstOrDefault(e => e.EntityId == parentId);
                    // newParent == null: parent missing totally
                    if (newParent == null)
                    {
                        orphans[entity.id] = entity;
                        return false;
                    }
                    if (!NoteOrphans(entities, parents, orphans, newParent))
                    {
                        // parent found, but it is an orphan itself
                        orphans[entity.id] = entity;
                        return false;
                    }
                }
            }

            // anything else treat as crumb
            parents[entity.id] = entity;
            return true;
        }

        /// <summary>
        /// Returns the direct children of parentId that have an item grid type; a null parentId
        /// returns the top-level ones. The clone flag is passed on to Get.
        /// </summary>
        public static List<Entity> GetAllItemGridEntities(long? parentId, bool clone)
        {
            return Get(clone).Where(e => e.ParentEntityId == parentId && Entity.Types.AllItemGridTypes.Contains(e.Type)).ToList();
        }

        #endregion

        #region Entity Types

        /// <summary>
        /// String constants for the record types. The three sets below are built from decoded
        /// strings, not from these constants.
        /// </summary>
        public class Types
        {
            public const string LocationsGrid = "LocationsGrid";
            public const string Location = "Location";
            public const string LocationGroup = "LocationGroup";
            public const string Warehouse = "Warehouse";
            public const string ItemsGrid = "ItemsGrid";
            public const string ItemsFrozenGrid = "ItemsFrozenGrid";
            public const string Item = "Item";
            public const string ItemGroup = "ItemGroup";
            public const string AutoItemGroup = "AutoItemGroup";
            public const string ItemSearch = "ItemSearch";
            public const string ItemOperatorReport = "ItemOperatorReport";
            public const string ItemManagerReport = "ItemManagerReport";
            public const string PrintDuplicate = "PrintDuplicate";
            public const string Key1 = "Key1";
            public const string Key2 = "Key2";
            public const string Key3 = "Key3";
            public const string Key4 = "Key4";
            public const string Key5 = "Key5";
            public const string Key6 = "Key6";
            public const string Key7 = "Key7";
            public const string Key8 = "Key8";
            public const string Key9 = "Key9";
            public const string Key0 = "Key0";
            public const string KeyDot = "KeyDot";
            public const string KeyBackspace = "KeyBackspace";
            public const string Customer = "Customer";
            public const string Note = "Note";
            public const string Loyalty = "Loyalty";
            public const string Payment = "Payment";
            public const string Advance = "Advance";
            public const string SearchByCode = "SearchByCode";
            public const string SearchByBarcode = "SearchByBarcode";
            public const string RegisterCash = "RegisterCash";
            public const string PriceChecker = "PriceChecker";
            public const string Return = "Return";
            public const string Blank = "Blank";
            public const string AdditionalDiscount = "AdditionalDiscount";
            public const string Category = "Category";
            public const string ChoosePaymentType = "ChoosePaymentType";
            public const string CloseOrder = "CloseOrder";
            public const string CustomImageButton = "CustomImageButton";
            public const string CustomTable = "CustomTable";
            public const string DeferrdPaymentTransfer = "DeferrdPaymentTransfer";
            public const string Discount = "Discount";
            public const string Filter = "Filter";
            public const string GroupOrder = "GroupOrder";
            public const string KitchenFilter = "KitchenFilter";
            public const string KitchenPreprint = "KitchenPreprint";
            public const string KitchenPrint = "KitchenPrint";
            public const string Kitchens = "Kitchens";
            public const string LocalKitchen = "LocalKitchen";
            public const string LocalKitchenPrint = "LocalKitchenPrint";
            public const string OperationInformationButton = "OperationInformationButton";
            public const string Out = "Out";
            public const string PaymentType = "PaymentType";
            public const string PaymentTypes = "PaymentTypes";
            public const string PaymentWrite = "PaymentWrite";
            public const string PrintCheck = "PrintCheck";
            public const string PrintPayment = "PrintPayment";
            public const string Shelve = "Shelve";
            public const string Waiters = "Waiters";

            /// <summary>
            /// Each access builds a new set of 28 names, so callers may change it freely, but the
            /// cost recurs on every call, as in the per-record checks of the cleanup routines.
            /// Every name in the admin set appears here too.
            /// </summary>
            public static HashSet<string> AllItemGridTypes
            {
                get
                {
                    return new HashSet<string>
                    {
                        StringDecoder.Decode(-56720107),
                        StringDecoder.Decode(-56720030),
                        StringDecoder.Decode(-56703234),
                        StringDecoder.Decode(-56703278),
                        StringDecoder.Decode(-56703199),
                        StringDecoder.Decode(-56703176),
                        StringDecoder.Decode(-56703216),
                        StringDecoder.Decode(-56703125),
                        StringDecoder.Decode(-56703120),
                        StringDecoder.Decode(-56703107),
                        StringDecoder.Decode(-56703158),
                        StringDecoder.Decode(-56703145),
                        StringDecoder.Decode(-56703140),
                        StringDecoder.Decode(-56703063),
                        StringDecoder.Decode(-56703050),
                        StringDecoder.Decode(-56703101),
                        StringDecoder.Decode(-56703096),
                        StringDecoder.Decode(-56703083),
                        StringDecoder.Decode(-56703008),
                        StringDecoder.Decode(-56698285),
                        StringDecoder.Decode(-56698280),
                        StringDecoder.Decode(-56698125),
                        StringDecoder.Decode(-56698115),
                        StringDecoder.Decode(-56702987),
                        StringDecoder.Decode(-56703030),
                        StringDecoder.Decode(-56703012),
                        StringDecoder.Decode(-56703951),
                        StringDecoder.Decode(-56698044),
                    };
                }
            }
            /// <summary>
            /// A set of 22 names: the full grid set minus six entries. Every name in the kiosk set
            /// appears here too.
            /// </summary>
            public static HashSet<string> AllKioskAdminItemGridTypes
            {
                get
                {
                    return new HashSet<string>
                    {
                        StringDecoder.Decode(-56720107),
                        StringDecoder.Decode(-56720030),
                        StringDecoder.Decode(-56703234),
                        StringDecoder.Decode(-56703199),
                        StringDecoder.Decode(-56703176),
                        StringDecoder.Decode(-56703216),
                        StringDecoder.Decode(-56703125),
                        StringDecoder.Decode(-56703120),
                        StringDecoder.Decode(-56703107),
                        StringDecoder.Decode(-56703158),
                        StringDecoder.Decode(-56703145),
                        StringDecoder.Decode(-56703140),
                        StringDecoder.Decode(-56703063),
                        StringDecoder.Decode(-56703050),
                        StringDecoder.Decode(-56703101),
                        StringDecoder.Decode(-56703096),
                        StringDecoder.Decode(-56703083),
                        StringDecoder.Decode(-56703008),
                        StringDecoder.Decode(-56702987),
                        StringDecoder.Decode(-56703030),
                        StringDecoder.Decode(-56703012),
                        StringDecoder.Decode(-56698044),
                    };
                }
            }
            /// <summary>
            /// The narrowest set, 17 names, all of which appear in the admin set.
            /// </summary>
            public static HashSet<string> AllKioskItemGridTypes
            {
                get
                {
                    return new HashSet<string>
                    {
                        StringDecoder.Decode(-56720107),
                        StringDecoder.Decode(-56720030),
                        StringDecoder.Decode(-56703234),
                        StringDecoder.Decode(-56703125),
                        StringDecoder.Decode(-56703120),
                        StringDecoder.Decode(-56703107),
                        StringDecoder.Decode(-56703158),
                        StringDecoder.Decode(-56703145),
                        StringDecoder.Decode(-56703140),
                        StringDecoder.Decode(-56703063),
                        StringDecoder.Decode(-56703050),
                        StringDecoder.Decode(-56703101),
                        StringDecoder.Decode(-56703096),
                        StringDecoder.Decode(-56703083),
                        StringDecoder.Decode(-56703008),
                        StringDecoder.Decode(-56702987),
                        StringDecoder.Decode(-56703030),
                    };
                }
            }
        }

        #endregion
    }
}
