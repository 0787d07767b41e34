/*
 * Stores named shift profiles as XML entities in a per-user file through XmlEntityBase, each
 * pairing a profile name with a database profile name. The entity cache, commit timer and file
 * mutex are static, so every instance shares them, while a static instance runs the lookups and
 * deletes. DefaultName caches the default profile between calls. CommitChanges saves the entry and
 * then deletes any other entry with the same name, so each name maps to one stored entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
    public class ShiftLocalProfile : XmlEntityBase<ShiftLocalProfile>
    {
        protected const String NameField = "Name";

        protected String name = DefaultProfileName;

        protected const String DBProfileNameField = "ShiftDBProfile";
        protected String dbname = Translator.GetString("Default Profile");

        protected static ShiftLocalProfile def;

        protected static ShiftLocalProfile[] entityCache;
        protected string entitiesFile;
        protected static System.Timers.Timer commitTimer;

        public const String DefaultProfileName = "ShiftProfile";

        public ShiftLocalProfile() { }
        protected override String EntitiesFile {
            get {
                if (String.IsNullOrEmpty(entitiesFile)) {
                    // The path is computed on first access and kept in the field, so an instance
                    // keeps using the same file even if the storage folder changes later.
                    entitiesFile = Path.Combine(StoragePaths.UserAppDataFolder, "shiftProfiles" + StoragePaths.ConfigFileSufix + ".xml");
                }
                return entitiesFile;
            }
        }

        protected override ShiftLocalProfile[] EntityCache { get { return entityCache; } set { entityCache = value; } }

        protected override Mutex FileLock { get { return fileLock; } }

        protected override Boolean LazyCommit { get { return false; } }

        protected override System.Timers.Timer CommitTimer { get { return commitTimer; } set { commitTimer = value; } }

        /// <summary>
        /// GetByName and CommitChanges use this instance to run their queries and deletes; it is
        /// never saved as a profile itself.
        /// </summary>
        protected static readonly ShiftLocalProfile staticEntity = new ShiftLocalProfile();
        protected static readonly Mutex fileLock = new Mutex(false);




        [DbColumn(NameField)]
        public String Name {
            get { return this.name; }
            set { this.name = value; this.isDirty = true; }
        }

        [DbColumn(DBProfileNameField)]
        public String DBProfileName {
            get { return this.dbname; }
            set { this.dbname = value; this.isDirty = true; }
        }

        public static ShiftLocalProfile DefaultName {
            get {
                // When no stored default exists, a new unsaved profile is cached in def, so later
                // reads return it without checking the file again until CommitChanges on the
                // default profile clears def.
                if (def == null) {
                    def = ShiftLocalProfile.GetByName(DefaultProfileName);
                }
                return def ?? (def = new ShiftLocalProfile { Name = DefaultProfileName });
            }
        }

        public override ShiftLocalProfile CommitChanges() {
            if (this.isDirty && this.name == DefaultProfileName) {
                // clear the cache so that the new default takes effect on the next usage
                def = null;
            }
            // The query runs after saving, so it sees this entry among those with the same Name;
            // all the others are deleted, leaving one entry per name.
            base.CommitChanges();
            var existingConfigs = ShiftLocalProfile.staticEntity.GetEntities(new Dictionary<string, object> {
                {NameField, this.name}
            });
            foreach (var shiftLocalProfile in existingConfigs) {
                // NOTE: Remove all repeted entities
                if (shiftLocalProfile.id != this.id) {
                    staticEntity.DeleteEntity(shiftLocalProfile.id);
                }
            }
            return this;
        }

        /// <summary>
        /// Returns whatever GetSingleEntity yields for the name; DefaultName treats a null result
        /// as meaning no default is stored.
        /// </summary>
        public static ShiftLocalProfile GetByName(String configProfileName) {
            return ShiftLocalProfile.staticEntity.GetSingleEntity(new Dictionary<string, object> {
                {NameField, configProfileName}
            });
        }

    }
}
