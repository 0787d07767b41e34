/*
 * Stores user-designed reports and report groups as entities in one XML file under the user's
 * app-data folder. Every instance shares a static cache, write lock and commit debouncer, which
 * the base class uses. The static methods work through a single private instance, and both GetAll
 * and CommitChanges first make sure the default group exists. After loading, PrepareFromDatabase
 * migrates each stored data field and matches each column against a fresh copy of the field
 * sources. Groups and reports sit in the same list and are told apart by EntityType, with GroupId
 * pointing an entry to its parent group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.ReportDesigner
{
	public class CustomReport : XmlEntityBase<CustomReport>, IPersistableEntity<CustomReport>, IStrongEntity
	{
		#region [ Private Class Members ]

		private string name;
		private string code;
		private CustomReportEntityType entityType;
		/// <summary>
		/// -1 means the entry has no parent group; CustomReportGroup.CommitChanges also writes -1
		/// when no group has the parent code.
		/// </summary>
		private long parentId = -1;
		private ColumnSettings[] columns;

		/// <summary>
		/// Shared by every instance and read or replaced only under entityCacheLock, through
		/// EntityCache.
		/// </summary>
		private static CustomReport[] entityCache;
		private static DateTime? entityCacheExpiry;
		private static DebounceHelper commitDebouncer;
		/// <summary>
		/// The static methods call the base class's entity operations through this one instance.
		/// </summary>
		private static readonly CustomReport instance = new CustomReport();
		private static readonly object entityCacheLock = new object();
		private static readonly object entitiesWriteLock = new object();

		#endregion

		public CustomReport()
		{ }

		/// <summary>
		/// Builds the stored form of a group: it copies the id, name and code, marks the entry as a
		/// Group and sets it dirty so that a commit writes it.
		/// </summary>
		public CustomReport(CustomReportGroup group)
		{
			id = group.Id;
			name = group.Name;
			code = group.Code;
			this.entityType = CustomReportEntityType.Group;
			isDirty = true;
		}

		#region [ Public Properties ]

		public string Name
		{
			get { return name; }
			set
			{
				if (name == value) return;

				name = value;
				OnPropertyChanged("Name");
			}
		}

		public string Code
		{
			get { return code; }
			set
			{
				if (code == value) return;

				code = value;
				OnPropertyChanged("Code");
			}
		}

		public CustomReportEntityType EntityType
		{
			get { return entityType; }
			set
			{
				if (entityType == value) return;

				entityType = value;
				OnPropertyChanged("EntityType");
			}
		}
		
		public long GroupId
		{
			get { return parentId; }
			set
			{
				if (parentId == value) return;

				parentId = value;
				OnPropertyChanged("GroupId");
			}
		}

		/// <summary>
		/// Always reads false and ignores assignment, so no entry is ever treated as soft-deleted;
		/// entries are removed through Delete.
		/// </summary>
		public bool Deleted
		{
			get { return false; } 
			set { }
		}

		public ColumnSettings[] Columns
		{
			get { return columns; } 
			set
			{
				columns = value;
				OnPropertyChanged("Columns");
			}
		}

		#endregion

		#region [ Protected Properties ]

		protected override string EntitiesFile
		{
			get { return Path.Combine(StoragePaths.UserAppDataFolder, "designed-report-items.xml"); }
		}

		protected override CustomReport[] EntityCache
		{
			get
			{
				lock (entityCacheLock)
				{
					return GetEntityCache(entityCache, entityCacheExpiry);
				}
			}
			set
			{
				lock (entityCacheLock)
				{
					entityCache = value;
					// Every assignment of the cache also resets its expiry through
					// GetNextCacheRefresh.
					entityCacheExpiry = GetNextCacheRefresh(100000);
				}
			}
		}

		protected override object WriteLock { get { return entitiesWriteLock; } }

		protected override bool LazyCommit { get { return true; } }

		/// <summary>
		/// The debouncer is held in a static field, so all instances share one.
		/// </summary>
		protected override DebounceHelper CommitDebouncer
		{
			get { return commitDebouncer; }
			set { commitDebouncer = value; }
		}

		protected override string DatabaseCategory
		{
			get { return "Designed Reports"; }
		}

		#endregion

		#region [ Internal methods ]

		/// <summary>
		/// Keeps each node's settings object in the order given, but skips nodes whose settings
		/// have no fields or a null first field. For example, three nodes where the second has an
		/// empty Fields array give two columns.
		/// </summary>
		internal void SetColumnsFromNodes(IEnumerable<FieldNode> fields)
		{
			var newColumns = new List<ColumnSettings>();

			foreach (var dispatcher in fields)
			{
				if (dispatcher.GetSettings().Fields.Length < 1 || dispatcher.GetSettings().Fields[0] == null) continue;
				newColumns.Add(dispatcher.GetSettings());
			}

			Columns = newColumns.ToArray();
		}

		#endregion

		#region [ Public static methods ]

		public override CustomReport CommitChanges()
		{
			// Makes sure the default group (id 1) is stored before the base commit writes this
			// entry.
			CustomReportGroup.EnsureDefaultGroup();
			return base.CommitChanges();
		}

		/// <summary>
		/// Runs after the reports are read: stored data fields are migrated to their current built-in
		/// form, then each column is matched against a fresh copy of the field sources.
		/// </summary>
		protected override CustomReport[] PrepareFromDatabase(CustomReport[] entities)
		{
			// Every column of every loaded report is matched against this one fresh copy of the
			// sources.
			var fdt = new ReportFieldCatalog();
			var allSources = fdt.CloneSources();

			foreach (var customReport in entities)
			{
				if (customReport.Columns == null) continue;

				foreach (var settings in customReport.Columns)
				{
					if (settings.Fields != null)
					{
						for (var i = 0; i < settings.Fields.Length; i++)
						{
							// call this to update built-in data-fields, because we have no idea about data-fields from the old versions 
							settings.Fields[i] = DataHelper.GetMigratedDataField(settings.Fields[i]);
						}
					}

					if (settings.StaticFilters != null)
					{
						foreach (var filter in settings.StaticFilters)
						{
							if (filter.FilteredFields != null)
							{
								for (var i = 0; i < filter.FilteredFields.Length; i++)
								{
									// call this to update built-in data-fields, because we have no idea about data-fields from the old versions 
									filter.FilteredFields[i] = DataHelper.GetMigratedDataField(filter.FilteredFields[i]);
								}
							}
						}
					}

					FieldNode node;
					fdt.FindSourceForSettings(out node, settings, allSources);
				}
			}

			return entities;
		}

		/// <summary>
		/// Returns groups and reports together, because both are stored as CustomReport; callers
		/// that need one kind filter by EntityType.
		/// </summary>
		public static IEnumerable<CustomReport> GetAll()
		{
			CustomReportGroup.EnsureDefaultGroup();
			return instance.GetAllEntities(true);
		}

		/// <summary>
		/// Returns null when no entry has the id.
		/// </summary>
		public static CustomReport GetById(long id)
		{
			return GetAll().FirstOrDefault(e => e.Id == id);
		}

		/// <summary>
		/// Compares names exactly and returns the first match, which may be a group as well as a
		/// report.
		/// </summary>
		private static CustomReport GetByName(string name)
		{
			return GetAll().FirstOrDefault(e => e.name == name);
		}

		public static string GetRestrictionName(long id)
		{
			// For example, id 7 gives "_DesignedReport.7".
			return "_DesignedReport." + id;
		}

		public static void Delete(long id)
		{
			// The user restriction is keyed by the same id, so it is removed together with the
			// entry.
			instance.DeleteEntity(id);
			UserRestriction.Delete(GetRestrictionName(id));
		}

		public static void Flush()
		{
			instance.FlushCache();
		}

		#endregion

		#region [ Public methods ]

		/// <summary>
		/// Each problem is passed to the callback. If the callback returns false, validation stops
		/// and returns false; if it returns true, validation goes on. An empty name is a warning
		/// with code 0. A name already used by a different entry is an error with code 1, and that
		/// other entry is passed along.
		/// </summary>
		public bool Validate(ValidateCallback callback, StateHolder state)
		{
			if (callback == null) throw new ArgumentNullException("callback");

			if (string.IsNullOrEmpty(name) && !callback(new ValidationErrorArgs(
				Translator.GetString("Enter a name for parameter."),
				ErrorSeverity.Warning, 0, state, null)))
				return false;

			var other = GetByName(name);
			if (other != null && other.Id != Id && !callback(new ValidationErrorArgs(
				string.Format(Translator.GetString("There is another parameter with the name '{0}'."), name),
				ErrorSeverity.Error, 1, state, other)))
				return false;

			return true;
		}

		#endregion
	}
}
