/*
 * Stores named end-of-day report selections as persisted entities and runs them for a resolved
 * location. Static members reach the base entity machinery through the shared dummy instance,
 * which reads and replaces the static cache under read_lock. Commits are lazy and go through the
 * static debouncer. Each report is paired with a user restriction whose name is the prefix plus
 * the report id, so Delete removes both. Execute picks a location and hands the stored flag, name
 * and ids to EndOfDayReports, while Validate reports a missing or duplicate name through a
 * caller-supplied callback.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.TouchScreen
{
    public class CustomEndOfDayReport : XmlEntityBase<CustomEndOfDayReport>, IPersistableEntity<CustomEndOfDayReport>, IStrongEntity
    {
        /// <summary>
        /// Joined with an id to form the restriction name; GetIdFromRestrictionName strips it back
        /// off.
        /// </summary>
        public const string RESTRICTION_NAME_PREFIX = "mnuRepCustomEndOfDayReport";

        /// <summary>
        /// Instance used only so the static members below can call the base class's instance
        /// methods.
        /// </summary>
        private static readonly CustomEndOfDayReport dummy = new CustomEndOfDayReport();
        /// <summary>
        /// Held while the cache array and its expiration are read or replaced, so the two always
        /// change together.
        /// </summary>
        private static readonly object read_lock = new object();
        private static readonly object write_lock = new object();

        public CustomEndOfDayReport()
        {
        }

        private string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    base.OnPropertyChanged("Name");
                }
            }
        }

        private bool is_manager_report;
        public bool IsManagerReport
        {
            get
            {
                return this.is_manager_report;
            }
            set
            {
                if (this.is_manager_report != value)
                {
                    this.is_manager_report = value;
                    base.OnPropertyChanged("IsManagerReport");
                }
            }
        }

        private int[] report_ids;
        /// <summary>
        /// Passed as is to EndOfDayReports in Execute; assigning a new array raises the change
        /// event, but editing its elements in place does not.
        /// </summary>
        public int[] ReportIds
        {
            get
            {
                return this.report_ids;
            }
            set
            {
                if (this.report_ids != value)
                {
                    this.report_ids = value;
                    base.OnPropertyChanged("ReportIds");
                }
            }
        }

        private static CustomEndOfDayReport[] cache;
        private static DateTime? cache_expiration;

        /// <summary>
        /// Shared by all instances; the setter stamps a fresh expiration from GetNextCacheRefresh
        /// each time the cache is replaced.
        /// </summary>
        protected override CustomEndOfDayReport[] EntityCache
        {
            get
            {
                lock (CustomEndOfDayReport.read_lock)
                {
                    return base.GetEntityCache(CustomEndOfDayReport.cache, CustomEndOfDayReport.cache_expiration);
                }
            }
            set
            {
                lock (CustomEndOfDayReport.read_lock)
                {
                    CustomEndOfDayReport.cache = value;
                    CustomEndOfDayReport.cache_expiration = base.GetNextCacheRefresh(100000);
                }
            }
        }

        protected override object WriteLock => CustomEndOfDayReport.write_lock;

        protected override bool LazyCommit => true;

        private static DebounceHelper commit_debouncer;

        protected override DebounceHelper CommitDebouncer
        {
            get { return commit_debouncer; }
            set { commit_debouncer = value; }
        }

        protected override string DatabaseCategory
        {
            get
            {
                return nameof(CustomEndOfDayReport);
            }
        }

        public static IEnumerable<CustomEndOfDayReport> GetAll()
        {
            return CustomEndOfDayReport.dummy.GetAllEntities(true);
        }

        public static CustomEndOfDayReport GetById(long id)
        {
            // Scans the whole cached list linearly and returns null when no report has the id.
            return CustomEndOfDayReport.GetAll().FirstOrDefault(e => e.Id == id);
        }

        private static CustomEndOfDayReport GetByName(string name)
        {
            // Compares the raw field, so a null name matches the first report whose name is also
            // null.
            return CustomEndOfDayReport.GetAll().FirstOrDefault(e => e.name == name);
        }

        public static string GetRestrictionName(long id)
        {
            return RESTRICTION_NAME_PREFIX + id;
        }

        /// <summary>
        /// Returns 0 when the prefix is missing or the rest is not a number, since TryParse leaves
        /// 0 on failure; the prefix followed by 42 gives 42, and the prefix followed by abc gives
        /// 0.
        /// </summary>
        public static long GetIdFromRestrictionName(string name)
        {
            if (!name.StartsWith(RESTRICTION_NAME_PREFIX))
            {
                return 0;
            }
            name = name.Substring(RESTRICTION_NAME_PREFIX.Length);

            long id;
            long.TryParse(name, out id);
            return id;
        }

        public static void Delete(long id)
        {
            CustomEndOfDayReport.dummy.DeleteEntity(id);

            // Removes the restriction named after this id so it does not outlive the report.
            UserRestriction.Delete(GetRestrictionName(id));
        }

        public static void Flush()
        {
            CustomEndOfDayReport.dummy.FlushCache();
        }

        /// <summary>
        /// Resolves the location in order: locked location, default location, the first top-level
        /// Position or MobileTerminal entity, and then the only Location when exactly one exists.
        /// It shows an error and runs nothing when none of these gives one.
        /// </summary>
        public void Execute()
        {
            long? location_id = BusinessDomain.LoggedInUser.LockedLocationId;
            // A lifted comparison is false for null, so this fallback runs only when the id is
            // non-null and zero or less.
            if (location_id <= 0)
            {
                location_id = BusinessDomain.LoggedInUser.DefaultLocationId;
            }
            // Sets the id to null when no matching entity is found, which sends control to the
            // single-location check below.
            if (location_id <= 0)
            {
                var pos = Entity.Get(true).FirstOrDefault(e => e.Type.IsIn(new[] { "Position", "MobileTerminal" }) && e.ParentEntityId == null);
                location_id = pos?.EntityId;
            }
            if (location_id == null)
            {
                var locations = Location.GetAll();
                // Zero or several locations leave no unique choice.
                if (locations.Count != 1)
                {
                    MessageError.ShowDialog(Translator.GetString("RetailEndOfDay_CouldNotDetermineLocation"), ErrorSeverity.Error);
                    return;
                }
                location_id = locations[0].Id;
            }

            new EndOfDayReports(IsManagerReport, Name, ReportIds).RunReport(location_id.Value);
        }

        /// <summary>
        /// The callback's return value decides whether validation goes on: false stops it and makes
        /// Validate return false, while true lets the rule be overridden.
        /// </summary>
        public bool Validate(ValidateCallback callback, StateHolder state)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            // An empty name is only a warning (code 0), so a callback that accepts it lets the
            // duplicate check still run.
            if (String.IsNullOrEmpty(this.name))
            {
                if (!callback(new ValidationErrorArgs(
                    Translator.GetString("CustomEndOfDaysReports_ShowPOS_CustomEndOfDayReports_NameMissing"),
                    ErrorSeverity.Warning, 0, state)))
                {
                    return false;
                }
            }

            var entity_with_same_name = GetByName(this.name);
            // A match on this report's own id is not a duplicate, so saving an existing report
            // unchanged passes; the clashing report is passed along with the error (code 1).
            if (entity_with_same_name != null && entity_with_same_name.Id != this.id)
            {
                if (!callback(new ValidationErrorArgs(
                    String.Format(Translator.GetString("CustomEndOfDaysReports_ShowPOS_CustomEndOfDayReports_DupeName"), this.name),
                    ErrorSeverity.Error, 1, state, entity_with_same_name)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
