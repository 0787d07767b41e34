/*
 * Keeps dashboard layout entries as persisted entities: one panels grid, plus chart panels placed
 * on it, each holding a report type, a data query and its visualizer settings. All storage state
 * lives in static fields: the cache and its refresh time, both locks, the commit debouncer, the
 * profile and the user id. Every instance therefore shares one store, including the private
 * singleton the static helpers use. The overrides supply the generic base with the default
 * entries, an XML file in the user app-data folder, the database category and the lazy-commit
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Widgets;
using Warehouse.Business.Reporting;
using Warehouse.Business.Geometry;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;
using Warehouse.Presentation.Visualization;
using Warehouse.Dashboard.Visualization;

using Newtonsoft.Json;

using Warehouse.Presentation;

namespace Warehouse.Dashboard
{
	public class Entity: EntityBase<Entity>
	{
		/// <summary>
		/// Used only so the static helpers can call the base class's instance methods; it is never
		/// handed to callers.
		/// </summary>
		private static readonly Entity singleton = new Entity ();
		/// <summary>
		/// Built once in the static constructor and returned through DefaultEntities.
		/// </summary>
		private static readonly Entity[] akm;
		/// <summary>
		/// The cache and cacheRefresh form a pair; both are read and written only while holding
		/// lck.
		/// </summary>
		private static Entity[] cache;
		private static DateTime? cacheRefresh;
		private static readonly object lck = new object ();
		private static readonly object writeLock = new object ();
		/// <summary>
		/// Static, so the debouncer the base stores through CommitDebouncer is shared by every
		/// instance.
		/// </summary>
		private static DebounceHelper commitDebouncer;
		private static string databaseProfile = string.Empty;
		private static string lastDatabaseProfile = string.Empty;
		private static long? lastDatabaseUserId;

		private string reportKey;
		private string reportTypeName;
		private object reportArguments;
		private DataQuery dataQuery;
		private VisualizerSettingsCollection visualizerSettings;
		private DataQueryResult dataQueryResult;

		/// <summary>
		/// Builds three default entries: a 2x2 PanelsGrid with id 1, and two sales-report panels at
		/// cells (0,0) and (1,0), which fill the grid's top row. Both panel queries have eleven
		/// filters in the same order and differ only in the date range on the second filter
		/// (LastMonth versus LastWeek). The bar panel lists Size followed by four NoColumn slots;
		/// BarVisualizer drops the NoColumn entries, so that chart plots Size alone. Each panel's
		/// settings collection holds its chart-specific settings plus a CurrentVisualizerSettings
		/// naming the visualizer type.
		/// </summary>
		static Entity ()
		{
			akm = new [] {
				new Entity () {
					Id = 1,
					Type = "PanelsGrid",
					Width = 2,
					Height = 2,
				},
				new Entity () {
					Id = 2,
					Type = Types.Panel,
					Name = Translator.GetString ("Default Chart 1"),
					X = 0,
					Y = 0,
					ReportTypeName = typeof (ReportQuerySales).AssemblyQualifiedName,
					DataQuery = new DataQuery (
						new DataFilter () 
							{ ShowColumns = true, Values = new object[] { null, null } },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[] { null, null, DateRanges.LastMonth } },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = false, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = false, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }) 
						{ OrderBy = DataField.OrderDate },
					VisualizerSettings = new VisualizerSettingsCollection () {
						new VisualizerSettingsWraper (new BarVisualizerSettings () {
							UseCustomAutoRefresh = false,
							GroupColumn = DataField.ClientName,
							ValueColumns = new DbField [] {
								DataField.Size,
								DataField.NoColumn,
								DataField.NoColumn,
								DataField.NoColumn,
								DataField.NoColumn
							},
							GroupByUnit = DateUnits.Month,
							OverlapBy = DateUnits.Quarter,
							HorizontalRotation = 0.4,
							VerticalRotation = 0.4,
							ItemGroupType = Controls.BarChart.ItemGroupTypes.Cluster,
							ItemDistributionType = Controls.BarChart.ItemDistributionTypes.Horizontal,
							LegendItemWidth = 130,
							LegendPosition = WidgetPosition.Bottom
						}),
						new VisualizerSettingsWraper (
							new CurrentVisualizerSettings (typeof (BarVisualizer).AssemblyQualifiedName))
					}
				},
				new Entity () {
					Id = 3,
					Type = Types.Panel,
					Name = Translator.GetString ("Default Chart 1"),
					X = 1,
					Y = 0,
					ReportTypeName = typeof (ReportQuerySales).AssemblyQualifiedName,
					DataQuery = new DataQuery (
						new DataFilter () 
							{ ShowColumns = true, Values = new object[] { null, null } },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[] { null, null, DateRanges.LastWeek } },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }, 
						new DataFilter () 
							{ ShowColumns = false, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = false, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] },
						new DataFilter () 
							{ ShowColumns = true, Values = new object[1] }) 
						{ OrderBy = DataField.OrderDate },
					VisualizerSettings = new VisualizerSettingsCollection () {
						new VisualizerSettingsWraper (new PieVisualizerSettings () {
							UseCustomAutoRefresh = false,
							GroupByColumn = DataField.ConditionName,
							SumColumn = DataField.Size,
							Inclination = 1.414,
							MaxSlices = 50,
							LegendItemWidth = 130,
							LegendPosition = WidgetPosition.Bottom
						}),
						new VisualizerSettingsWraper (
							new CurrentVisualizerSettings (typeof (PieVisualizer).AssemblyQualifiedName))
					}
				}
			};
		}

		/// <summary>
		/// Dirty when either the base flag or the settings collection reports changes. The field is
		/// read instead of the property so that checking does not create an empty collection.
		/// </summary>
		public override bool IsDirty {
			get {
				if (base.IsDirty) {
					return true;
				}
				return visualizerSettings != null && visualizerSettings.IsDirty;
			}
			// Setting false also clears the settings collection, so a saved entity reports clean
			// on both halves. Setting true marks only the base flag.
			set {
				base.IsDirty = value;
				if (!value && visualizerSettings != null) {
					visualizerSettings.IsDirty = false;
				}
			}
		}

		protected override Entity [] DefaultEntities {
			get {
				return akm;
			}
		}

		protected override string EntitiesFile {
			get {
				return Path.Combine (StoragePaths.UserAppDataFolder, "dashBoard.xml");
			}
		}

		/// <summary>
		/// Both accessors hold lck, so a reader never sees a new cache array paired with the old
		/// refresh time.
		/// </summary>
		protected override Entity [] EntityCache {
			get {
				lock (lck) {
					return GetEntityCache (cache, cacheRefresh);
				}
			}
			set {
				lock (lck) {
					cache = value;
					cacheRefresh = GetNextCacheRefresh (100000);
				}
			}
		}

		/// <summary>
		/// A separate object from lck, so code holding one lock does not wait on the other.
		/// </summary>
		protected override object WriteLock {
			get {
				return writeLock;
			}
		}

		protected override bool LazyCommit {
			get {
				return true;
			}
		}

		protected override DebounceHelper CommitDebouncer {
			get {
				return commitDebouncer;
			}
			set {
				commitDebouncer = value;
			}
		}

		protected override string DatabaseCategory {
			get {
				return "DashBoard";
			}
		}

		/// <summary>
		/// Instance accessors over a static field: assigning it on any Entity changes it for every
		/// Entity. JsonIgnore keeps it out of each entity's JSON form.
		/// </summary>
		[JsonIgnore]
		public override string DatabaseProfile { 
			get {
				return databaseProfile;
			}
			set {
				databaseProfile = value;
			}
		}

		[JsonIgnore]
		protected override string LastDatabaseProfile {
			get {
				return lastDatabaseProfile;
			} set {
				lastDatabaseProfile = value;
			}
		}

		protected override bool UserSpecific {
			get {
				return true;
			}
		}

		protected override long? LastDatabaseUserId {
			get {
				return lastDatabaseUserId;
			}
			set {
				lastDatabaseUserId = value;
			}
		}

		/// <summary>
		/// Each setter returns early on an equal value, so PropertyChanged fires only on a real
		/// change.
		/// </summary>
		public string ReportKey {
			get {
				return reportKey;
			}
			set {
				if (reportKey == value) {
					return;
				}
				reportKey = value;
				OnPropertyChanged ("ReportKey");
			}
		}

		public string ReportTypeName {
			get {
				return reportTypeName;
			}
			set {
				if (reportTypeName == value) {
					return;
				}
				reportTypeName = value;
				OnPropertyChanged ("ReportTypeName");
			}
		}

		/// <summary>
		/// Unlike the other setters, this one raises a notification even when the same value is
		/// assigned again.
		/// </summary>
		public object ReportArguments {
			get {
				return reportArguments;
			}
			set {
				reportArguments = value;
				OnPropertyChanged ("ReportFlags");
			}
		}

		/// <summary>
		/// Compared by reference: changing the existing query object in place raises no
		/// notification.
		/// </summary>
		public DataQuery DataQuery {
			get {
				return dataQuery;
			}
			set {
				if (dataQuery == value) {
					return;
				}
				dataQuery = value;
				OnPropertyChanged ("DataQuery");
			}
		}

		/// <summary>
		/// Never returns null. The first read creates an empty collection without raising a
		/// property change; assigning a different collection does raise one.
		/// </summary>
		public VisualizerSettingsCollection VisualizerSettings {
			get {
				return visualizerSettings ?? (visualizerSettings = new VisualizerSettingsCollection ());
			}
			set {
				if (visualizerSettings == value) {
					return;
				}
				visualizerSettings = value;
				OnPropertyChanged ("VisualizerSettings");
			}
		}

		/// <summary>
		/// Excluded from XML and JSON, so a query result lives only in memory and is never saved
		/// with the entity.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public DataQueryResult DataQueryResult { 
			get {
				return dataQueryResult;
			}
			set {
				dataQueryResult = value;
			}
		}

		public class Types
		{
			public const string PanelsGrid = "PanelsGrid";
			/// <summary>
			/// nameof yields "EntityPanel", so stored Type values for panels must match that text
			/// exactly.
			/// </summary>
			public const string Panel = nameof (EntityPanel);
			/// <summary>
			/// To not show the panel.
			/// </summary>
			public const string Blank = "Blank";
		}

		/// <summary>
		/// GetAll, Delete and Flush all delegate to the singleton and so act on the shared static
		/// store.
		/// </summary>
		public static IEnumerable<Entity> GetAll ()
		{
			return singleton.GetAllEntities (true);
		}

		/// <summary>
		/// Accepts only a PanelsGrid whose Order is null; grids with an Order set are skipped. If
		/// none is found, a new 2x2 grid is created and committed before it is returned.
		/// </summary>
		public static Entity EnsurePanelsGrid ()
		{
			Entity grid = GetAll ().FirstOrDefault (e => e.Type == Entity.Types.PanelsGrid && e.Order == null);

			if (grid == null) {
				grid = new Entity () {
					Type = Entity.Types.PanelsGrid,
					Width = 2,
					Height = 2
				};
				grid.CommitChanges ();
			}

			return grid;
		}

		public static void Delete (long id)
		{
			singleton.DeleteEntity (id);
		}

		public static void Flush ()
		{
			singleton.FlushCache ();
		}

		/// <summary>
		/// After the base clone, dataQuery and visualizerSettings are replaced with the results of
		/// their own Clone calls, so the copy does not hold the same objects as the original. Null
		/// fields stay null.
		/// </summary>
		public override object Clone ()
		{
			var clone = (Entity) base.Clone ();

			if (dataQuery != null) {
				clone.dataQuery = dataQuery.Clone ();
			}
			if (visualizerSettings != null) {
				clone.visualizerSettings = (VisualizerSettingsCollection) visualizerSettings.Clone ();
			}

			// Copies the raw field, not the IsDirty property, so the settings collection's dirty
			// state is not folded into the clone's base flag.
			clone.isDirty = this.isDirty;

			return clone;
		}
	}
}
