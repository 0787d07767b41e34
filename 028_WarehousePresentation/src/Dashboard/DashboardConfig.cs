using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Presentation.Dashboard
{
	/// <summary>
	/// One tile of the board: it either executes a report (ReportType + Arg + Query), or runs a toolbar command
	/// (Type = Shortcut, MenuName refers to a MenuItemBase.Name of the main menu).
	/// </summary>
	public class DashboardTile
	{
		[XmlAttribute]
		public DashboardTileType Type { get; set; }

		[XmlIgnore]
		public bool IsShortcut { get { return Type == DashboardTileType.Shortcut; } }

		/// <summary>
		/// Shortcut tiles: RestrictionTree/MainMenu name of the command to run (e.g. "mnuOperSales").
		/// </summary>
		public string MenuName { get; set; }

		/// <summary>
		/// Shortcut tiles: the command icon.
		/// </summary>
		public string Icon { get; set; }

		/// <summary>
		/// Report tiles: ReportQueryBase subclass name.
		/// </summary>
		public string ReportType { get; set; }

		/// <summary>
		/// Report tiles: menu name of the report entry.
		/// </summary>
		public string ReportMenuName { get; set; }

		/// <summary>
		/// Report tiles: whether the report constructor receives Arg.
		/// </summary>
		public bool HasArg { get; set; }

		/// <summary>
		/// Report tiles: report constructor argument (EStat/category id...).
		/// </summary>
		public long Arg { get; set; }

		/// <summary>
		/// Report tiles: the filters of the report.
		/// </summary>
		public DataQuery Query { get; set; }

		/// <summary>
		/// Tile title.
		/// </summary>
		public string Title { get; set; } = string.Empty;

		/// <summary>
		/// Report tiles: ChartVisualizer/TableVisualizer settings.
		/// </summary>
		public VisualizerSettingsCollection Visualizer { get; set; } = new VisualizerSettingsCollection();

		/// <summary>
		/// Auto refresh period in seconds, 0 = manual.
		/// </summary>
		public int RefreshSeconds { get; set; } = 300;

		/// <summary>
		/// Width of the tile in grid columns.
		/// </summary>
		public int ColumnSpan { get; set; } = 1;

		/// <summary>
		/// Height of the tile in grid rows.
		/// </summary>
		public int RowSpan { get; set; } = 1;

		/// <summary>
		/// A shortcut tile: it runs a normal toolbar command instead of building a report.
		/// </summary>
		public static DashboardTile Shortcut(string menuName)
		{
			return new DashboardTile()
			{
				Type = DashboardTileType.Shortcut,
				MenuName = menuName,
				RefreshSeconds = 0
			};
		}

		/// <summary>
		/// Shallow copy: Query is shared with the source tile and only Visualizer is copied, so
		/// editing the clone's visualizer leaves the original alone.
		/// </summary>
		public DashboardTile Clone()
		{
			var result = (DashboardTile)MemberwiseClone();
			result.Visualizer = (VisualizerSettingsCollection)Visualizer.Clone();
			return result;
		}

		/// <summary>
		/// The report of the tile with its execution filters.
		/// </summary>
		public ReportQueryBase CreateReportQuery()
		{
			// ReportType holds an assembly qualified name; a renamed or removed report class gives
			// null here and the tile reports no query.
			var reportType = String.IsNullOrEmpty(ReportType) ? null : System.Type.GetType(ReportType);
			if (reportType == null)
				return null;
			// HasArg picks the constructor, so a tile saved with HasArg needs a report type with a
			// constructor taking one long.
			return HasArg ? (ReportQueryBase)Activator.CreateInstance(reportType, Arg) : (ReportQueryBase)Activator.CreateInstance(reportType);
		}

		/// <summary>
		/// Throws when the report type cannot be resolved; callers must catch this and show the
		/// message.
		/// </summary>
		public DataQueryResult Execute(out ReportQueryBase report)
		{
			report = CreateReportQuery();
			if (report == null)
				throw new InvalidOperationException(Translator.GetString("The report is not available."));
			// Without stored filters the report runs with the filters it sets up by default.
			if (Query != null)
				report.SetDataQuery(Query);
			return report.ExecuteReport(false);
		}
	}

	/// <summary>
	/// Board layout, stored per user as XML.
	/// </summary>
	public class DashboardConfig
	{
		public static readonly string[] DefaultShortcuts = new[] {
		"mnuOperSales", "mnuOperDeliveries", "mnuOperTransfer", "mnuEditAdminRevision", "mnuEditGoods", "mnuEditPartners",
		"resSTRetail", "resSTRestaurant", "mnuRepGoodsSale", "mnuRepGoodsQttyInDate", "mnuRepGoodsBestProfit", "mnuRepPartnersDebt"
	};

		public static string FileName => Path.Combine(StoragePaths.UserAppDataFolder, "dashboard" + StoragePaths.ConfigFileSufix + ".xml");

		public int Columns { get; set; } = 2;

		public List<DashboardTile> Tiles { get; set; } = new List<DashboardTile>();

		/// <summary>
		/// Seeds an empty board with the default shortcuts whose commands exist.
		/// </summary>
		public bool SeedShortcuts(Func<string, bool> menuItemExists)
		{
			// Seeding only touches an empty board, so a user who removed all tiles gets the
			// defaults back, while a board with any tile is left alone.
			if (Tiles.Count > 0)
				return false;
			// Only shortcuts whose command the predicate accepts are added, keeping the order of
			// DefaultShortcuts.
			Tiles.AddRange(DefaultShortcuts.Where(menuItemExists).Select(DashboardTile.Shortcut));
			if (Tiles.Count == 0)
				return false;
			// Shortcut tiles are small, so a seeded board uses the widest layout of four columns
			// instead of the default two.
			Columns = 4;
			return true;
		}

		public static DashboardConfig Load()
		{
			try
			{
				if (File.Exists(FileName))
				{
					using (StreamReader reader = File.OpenText(FileName))
					{
						DashboardConfig result = (DashboardConfig)new XmlSerializer(typeof(DashboardConfig)).Deserialize(reader);
						if (result != null)
						{
							// Clamps a hand-edited or damaged column count into 1..4, e.g. 0
							// becomes 1 and 7 becomes 4.
							result.Columns = Math.Max(1, Math.Min(4, result.Columns));
							return result;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A missing, unreadable or invalid file is logged and replaced by an empty board,
				// which callers may then seed.
				ErrorHandling.LogException(ex);
			}
			return new DashboardConfig();
		}

		public void Save()
		{
			try
			{
				using (StreamWriter writer = File.CreateText(FileName))
				{
					new XmlSerializer(typeof(DashboardConfig)).Serialize(writer, this);
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged; the caller never learns the layout was not written.
				ErrorHandling.LogException(ex);
			}
		}
	}

	/// <summary>
	/// The dashboard as a startup page.
	/// </summary>
	[Extension("/Warehouse/Presentation/WorkBook")]
	public class StartupDashboard : StartupPage
	{
		public StartupDashboard() : base(Translator.GetString("Dashboard"), typeof(WbpDashboard)) { }

		/// <summary>
		/// Profiles whose configured startup page is not among the offered startup pages switch to the dashboard,
		/// which gets seeded with shortcuts.
		/// </summary>
		public static bool MigrateStartupPage(Presentation.OS.MenuItemCollectionBase menu)
		{
			string configured = BusinessDomain.AppConfiguration.StartupPageClass;
			// An empty setting or one naming an offered page is left as it is; only an unknown
			// page class is migrated.
			if (string.IsNullOrEmpty(configured) || PresentationDomain.StartupPages.Any(p => p.ClassName == configured))
				return false;
			BusinessDomain.AppConfiguration.StartupPageClass = typeof(WbpDashboard).FullName;
			((ConfigurationProvider)BusinessDomain.AppConfiguration).Save(true);
			SeedDashboard(menu);
			return true;
		}

		/// <summary>
		/// Fills an empty board with the default shortcuts available in the menu.
		/// </summary>
		public static void SeedDashboard(Presentation.OS.MenuItemCollectionBase menu)
		{
			DashboardConfig config = DashboardConfig.Load();
			// With no menu to check against, any name starting with "mnu" counts as existing, so
			// the "resST" defaults are skipped.
			if (config.SeedShortcuts(name => menu != null ? menu.FindMenuItem(name, true) != null : name.StartsWith("mnu")))
				config.Save();
		}
	}

	/// <summary>
	/// The dashboard as a setup assistant purpose.
	/// </summary>
	[Extension("/Warehouse/Presentation/SetupAssistant/Purpose")]
	public class DashboardPurpose : SetupAssistant.PurposeBase
	{
		public override int Ordinal
		{
			get { return 5; }
		}

		protected override string Label
		{
			get { return Translator.GetString("Dashboard - General administration"); }
		}

		public override Gtk.Image Image
		{
			get { return FormHelper.LoadImage("GenericPurpose.png", 220, 170); }
		}

		public override void Select()
		{
			// Unlike MigrateStartupPage, this does not save the configuration.
			BusinessDomain.AppConfiguration.StartupPageClass = typeof(WbpDashboard).FullName;
			// MainForm may not exist yet during setup; a null menu falls back to the name-prefix
			// rule in SeedDashboard.
			StartupDashboard.SeedDashboard(PresentationDomain.MainForm?.MainMenu);
		}
	}
}
