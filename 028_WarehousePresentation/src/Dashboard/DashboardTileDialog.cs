/*
 * Builds a modal dialog that edits one dashboard tile in place, as either a report tile or a
 * shortcut to a menu command. The constructor fills combo boxes from the flattened reports tree
 * and from the main menu, and UpdateTypeRows shows only the rows for the chosen tile type. The
 * Filters and View buttons call CreateReport, which writes the chosen report's type, menu name and
 * argument into the tile before building the report. Changing the report also resets the tile's
 * query and visualizer at once, so these changes stay even if the dialog is later cancelled. Run
 * loops until the user cancels or the input is complete, and then writes the remaining fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Presentation.Dashboard
{
	/// <summary>
	/// Editor of one dashboard tile: a shortcut to a toolbar command, or a report with its filters and visualizer.
	/// Modifies the tile in place.
	/// </summary>
	public class DashboardTileDialog : Dialog
	{
		/// <summary>
		/// Refresh periods in seconds, matching the items of cboInterval index for index; 0 is
		/// shown as "Manually". A tile whose RefreshSeconds is not in this list opens on index 0,
		/// because Array.IndexOf returns -1 and Math.Max raises it to 0.
		/// </summary>
		private static readonly int[] intervals = new int[] { 0, 30, 60, 300, 900, 3600 };

		private readonly DashboardTile tile;
		private readonly Button btnOK;
		/// <summary>
		/// Title that was last filled in from a report name. While txtTitle still equals it or is
		/// empty, switching reports replaces the title; a title the user typed is kept.
		/// </summary>
		private string titleFromReport;

		/// <summary>
		/// These lists run parallel to the items of cboReport and cboCommand, so the active combo
		/// index picks the list element. Anything appended to one must be appended to the other in
		/// the same order.
		/// </summary>
		private readonly List<ReportEntryNode> reports = new List<ReportEntryNode>();
		private readonly List<MenuItemBase> commands = new List<MenuItemBase>();

		private readonly ComboBoxText cboType = new ComboBoxText() { Name = "cboTileType" };
		private readonly Entry txtTitle = new Entry() { Name = "txtTileTitle", Hexpand = true };
		private readonly ComboBoxText cboReport = new ComboBoxText() { Name = "cboTileReport", Hexpand = true };
		private readonly ComboBoxText cboCommand = new ComboBoxText() { Name = "cboTileCommand", Hexpand = true };
		private readonly ComboBoxText cboInterval = new ComboBoxText() { Name = "cboTileInterval" };
		private readonly ComboBoxText cboWidth = new ComboBoxText() { Name = "cboTileWidth" };
		private readonly ComboBoxText cboHeight = new ComboBoxText() { Name = "cboTileHeight" };
		private readonly Label lblFilters = new Label() { Xalign = 0, Hexpand = true, Ellipsize = Pango.EllipsizeMode.End };
		private readonly Label lblVisualizer = new Label() { Xalign = 0, Hexpand = true };
		/// <summary>
		/// Labels and widgets of rows that belong only to report tiles or only to shortcut tiles;
		/// UpdateTypeRows toggles their visibility.
		/// </summary>
		private readonly List<Widget> reportRows = new List<Widget>();
		private readonly List<Widget> shortcutRows = new List<Widget>();

		public DashboardTileDialog(DashboardTile tile)
		{
			this.tile = tile;
			Title = Translator.GetString("Dashboard tile");
			Modal = true;
			TransientFor = Warehouse.Component.ComponentHelper.TopWindow as Window;
			DefaultWidth = 520;
			var grid = new Grid() { RowSpacing = 6, ColumnSpacing = 8, MarginStart = 12, MarginEnd = 12, MarginTop = 12, MarginBottom = 6 };
			int row = 0;

			// Puts a caption and a widget on the next grid row and, when a group is given, records
			// both so the row can be shown or hidden.
			void Field(string caption, Widget widget, List<Widget> group = null)
			{
				var label = new Label() { Text = caption, Xalign = 0 };
				grid.Attach(label, 0, row, 1, 1);
				grid.Attach(widget, 1, row, 1, 1);
				group?.Add(label);
				group?.Add(widget);
				row++;
			}

			cboType.AppendText(Translator.GetString("Report"));
			cboType.AppendText(Translator.GetString("Shortcut"));
			// Index 0 is Report and 1 is Shortcut; the IsShortcut property reads the same index.
			cboType.Active = tile.IsShortcut ? 1 : 0;
			cboType.Changed += (o, e) => UpdateTypeRows();
			Field(Translator.GetString("Type"), cboType);

			Flatten(PresentationDomain.ReportsTree);
			foreach (var report in reports)
				cboReport.AppendText(ReportName(report));
			// When no report has the tile's menu name, FindIndex gives -1 and the first report is
			// selected.
			cboReport.Active = Math.Max(0, reports.FindIndex(r => r.Name == tile.ReportMenuName));
			cboReport.Changed += (o, e) =>
			{
				// Filters and visualizer settings belong to the previous report, so they are
				// dropped as soon as another report is picked.
				tile.Query = null;
				tile.Visualizer = new VisualizerSettingsCollection();
				if (String.IsNullOrEmpty(txtTitle.Text) || txtTitle.Text == titleFromReport)
					txtTitle.Text = titleFromReport = CurrentReportName();
				UpdateLabels();
			};
			Field(Translator.GetString("Report"), cboReport, reportRows);

			CollectCommands(PresentationDomain.MainForm.MainMenu, new List<string>());
			// Keeps an existing shortcut selectable even when CollectCommands skipped it, as long
			// as the main menu can still find it. It is appended to both lists to keep the indexes
			// aligned.
			if (!String.IsNullOrEmpty(tile.MenuName) && commands.All(c => c.Name != tile.MenuName))
			{
				// The tile command is not offered by FavoritesBar, still show it.
				var own = PresentationDomain.MainForm.MainMenu.FindMenuItem(tile.MenuName, true);
				if (own != null)
				{
					commands.Add(own);
					cboCommand.AppendText(own.GetToolbarText(true));
				}
			}
			cboCommand.Active = Math.Max(0, commands.FindIndex(c => c.Name == tile.MenuName));
			cboCommand.Changed += (o, e) => UpdateTypeRows();
			Field(Translator.GetString("Command"), cboCommand, shortcutRows);

			txtTitle.Text = tile.Title;
			// An existing title counts as automatic, so the first report change replaces it unless
			// the user has edited it.
			titleFromReport = String.IsNullOrEmpty(tile.Title) ? null : tile.Title;
			Field(Translator.GetString("Title"), txtTitle);

			var filters = new Box(Orientation.Horizontal, 6);
			filters.Append(lblFilters);
			var btnFilters = new Button() { Label = Translator.GetString("Filters..."), Name = "btnTileFilters" };
			btnFilters.Clicked += (o, e) => EditFilters();
			filters.Append(btnFilters);
			Field(Translator.GetString("Filters"), filters, reportRows);

			var view = new Box(Orientation.Horizontal, 6);
			view.Append(lblVisualizer);
			var btnView = new Button() { Label = Translator.GetString("View..."), Name = "btnTileView" };
			btnView.Clicked += (o, e) => EditVisualizer();
			view.Append(btnView);
			Field(Translator.GetString("Shown as"), view, reportRows);

			foreach (int interval in intervals)
				cboInterval.AppendText(IntervalName(interval));
			cboInterval.Active = Math.Max(0, Array.IndexOf(intervals, tile.RefreshSeconds));
			Field(Translator.GetString("Refresh every"), cboInterval, reportRows);

			var size = new Box(Orientation.Horizontal, 6);
			for (int i = 1; i <= 2; i++)
			{
				cboWidth.AppendText(i.ToString());
				cboHeight.AppendText(i.ToString());
			}
			// Spans are limited to 1 or 2. A ColumnSpan of 3 gives index Min(1, 2) = 1, shown as
			// "2", and Run writes back Active + 1 = 2. A span of 0 or less clamps to index 0.
			cboWidth.Active = Math.Max(0, Math.Min(1, tile.ColumnSpan - 1));
			cboHeight.Active = Math.Max(0, Math.Min(1, tile.RowSpan - 1));
			size.Append(new Label() { Text = Translator.GetString("Columns") });
			size.Append(cboWidth);
			size.Append(new Label() { Text = Translator.GetString("Rows"), MarginStart = 8 });
			size.Append(cboHeight);
			Field(Translator.GetString("Size"), size);

			ContentArea.Append(grid);
			AddButton(Translator.GetString("Cancel"), ResponseType.Cancel);
			btnOK = (Button)AddButton(Translator.GetString("OK"), ResponseType.Ok);
			btnOK.Name = "btnTileOK";
			DefaultResponse = ResponseType.Ok;
			UpdateLabels();
			// ShowAll makes every row visible, so UpdateTypeRows must run after it to hide the
			// rows of the other tile type.
			grid.ShowAll();
			UpdateTypeRows();
		}

		private bool IsShortcut => cboType.Active == 1;

		private void UpdateTypeRows()
		{
			foreach (var widget in reportRows)
				widget.Visible = !IsShortcut;
			foreach (var widget in shortcutRows)
				widget.Visible = IsShortcut;
			// For shortcuts, the chosen command's toolbar text appears as a placeholder in the
			// empty title field.
			txtTitle.PlaceholderText = IsShortcut ? CurrentCommand?.GetToolbarText(true) ?? String.Empty : String.Empty;
		}

		/// <summary>
		/// Walks the menu depth first. The path list holds the captions of the enclosing submenus
		/// and is restored after each recursion, so a command two submenus deep is listed as "A › B
		/// › name".
		/// </summary>
		private void CollectCommands(IEnumerable<MenuItemBase> items, List<string> path)
		{
			foreach (var item in items)
			{
				// Separators, hidden items, the command palette entry and items without toolbar
				// text are skipped. Submenus are never listed themselves; only leaves accepted by
				// FavoritesBar.IsAvailable are listed.
				if (item.IsSeparator || !item.Visible || item.Name == "mnuViewCommandPalette")
					continue;
				string name = item.GetToolbarText(true);
				if (String.IsNullOrWhiteSpace(name))
					continue;
				if (item.SubItems.Count > 0)
				{
					path.Add(name);
					CollectCommands(item.SubItems, path);
					path.RemoveAt(path.Count - 1);
				}
				else if (FavoritesBar.IsAvailable(item))
				{
					commands.Add(item);
					cboCommand.AppendText((path.Count > 0 ? String.Join(" › ", path) + " › " : String.Empty) + name);
				}
			}
		}

		/// <summary>
		/// Null when the combo has no selection or no commands were collected.
		/// </summary>
		private MenuItemBase CurrentCommand => cboCommand.Active >= 0 && cboCommand.Active < commands.Count ? commands[cboCommand.Active] : null;

		/// <summary>
		/// Collects, in preorder, each node of the reports tree that carries a report type in
		/// Value; group nodes without one are left out.
		/// </summary>
		private void Flatten(ReportEntryNode node)
		{
			if (node == null)
				return;
			if (node.Value != null)
				reports.Add(node);
			foreach (var child in node.Children)
				Flatten(child);
		}

		private static string ReportName(ReportEntryNode node) => PresentationDomain.GetReportCaption(node);

		private ReportEntryNode CurrentReport => cboReport.Active >= 0 && cboReport.Active < reports.Count ? reports[cboReport.Active] : null;

		private string CurrentReportName() => CurrentReport != null ? ReportName(CurrentReport) : String.Empty;

		/// <summary>
		/// Uses the largest unit below the next threshold: 30 gives "30 s", 300 gives "5 min", 3600
		/// gives "1 h". Integer division drops remainders, so 90 gives "1 min".
		/// </summary>
		private static string IntervalName(int seconds)
		{
			if (seconds <= 0)
				return Translator.GetString("Manually");
			if (seconds < 60)
				return String.Format(Translator.GetString("{0} s"), seconds);
			if (seconds < 3600)
				return String.Format(Translator.GetString("{0} min"), seconds / 60);
			return String.Format(Translator.GetString("{0} h"), seconds / 3600);
		}

		/// <summary>
		/// A new instance of the chosen report, configured with the filters of the tile.
		/// </summary>
		private ReportQueryBase CreateReport()
		{
			var node = CurrentReport;
			if (node == null)
				return null;
			// The assembly-qualified name lets System.Type.GetType in CreateReportQuery resolve
			// the type outside the calling assembly.
			tile.ReportType = node.Value.AssemblyQualifiedName;
			tile.ReportMenuName = node.Name;
			// Only the first argument of the report entry is kept, converted to long. Entries
			// without an object[] of arguments use the parameterless constructor.
			var args = node.Args as object[];
			tile.HasArg = args != null && args.Length > 0;
			tile.Arg = tile.HasArg ? Convert.ToInt64(args[0]) : 0;
			return tile.CreateReportQuery();
		}

		private void EditFilters()
		{
			var query = CreateReport();
			if (query == null)
				return;
			using (var form = new ReportFilter(query))
			{
				// Existing custom filters are loaded into the form; otherwise it starts from the
				// report defaults. Only OK stores the new query.
				if (tile.Query != null)
					form.SetDataQuery(tile.Query);
				else
					form.SetDataQuery();
				if (form.Run() != (int)ResponseType.Ok)
					return;
				tile.Query = form.GetDataQuery(false);
			}
			UpdateLabels();
		}

		private void EditVisualizer()
		{
			var query = CreateReport();
			if (query == null)
				return;
			try
			{
				if (tile.Query != null)
					query.SetDataQuery(tile.Query);
				// The report is executed with the tile's filters so that the settings dialog
				// receives real result data together with tile.Visualizer.
				var result = query.ExecuteReport(false);
				using (var dialog = new VisualizerSettingsDialog(result, tile.Visualizer))
				{
					dialog.Run();
				}
				// The result data is disposed after the dialog closes. If execution or the dialog
				// throws, the error is logged and shown instead, and the labels are refreshed
				// either way.
				result.Result.Dispose();
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);
				MessageError.ShowDialog(ex.Message, ErrorSeverity.Error, ex);
			}
			UpdateLabels();
		}

		private void UpdateLabels()
		{
			lblFilters.Text = tile.Query != null ? Translator.GetString("Custom filters") : Translator.GetString("Default filters");
			var type = tile.Visualizer.GetVisualizerType();
			// Any visualizer type other than ChartVisualizer, including none, is shown as Table.
			lblVisualizer.Text = type == typeof(ChartVisualizer) ? Translator.GetString("Chart") : Translator.GetString("Table");
		}

		/// <summary>
		/// Runs the dialog modally in a loop, so a warning about missing input returns the user to
		/// the dialog instead of closing it.
		/// </summary>
		public ResponseType Run()
		{
			DialogBase.PushModalDialog(this, "DashboardTile");
			try
			{
				while (true)
				{
					var response = (ResponseType)WidgetCompat.Run(this);
					if (response != ResponseType.Ok)
						return response;
					if (IsShortcut)
					{
						if (CurrentCommand == null)
						{
							MessageError.ShowDialog(Translator.GetString("Choose a command."), ErrorSeverity.Warning);
							continue;
						}
						// Shortcut tiles clear every report field and never refresh on their own.
						tile.Type = DashboardTileType.Shortcut;
						tile.MenuName = CurrentCommand.Name;
						tile.Title = txtTitle.Text.Trim();
						tile.ReportType = null;
						tile.ReportMenuName = null;
						tile.HasArg = false;
						tile.Arg = 0;
						tile.Query = null;
						tile.RefreshSeconds = 0;
						tile.ColumnSpan = cboWidth.Active + 1;
						tile.RowSpan = cboHeight.Active + 1;
						return ResponseType.Ok;
					}
					tile.Type = DashboardTileType.Report;
					tile.MenuName = null;
					// CreateReport also writes ReportType, ReportMenuName, HasArg and Arg. It
					// returns null when no report is selected or its type cannot be created.
					if (CreateReport() == null)
					{
						MessageError.ShowDialog(Translator.GetString("Choose a report."), ErrorSeverity.Warning);
						continue;
					}
					// An empty title falls back to the report caption.
					tile.Title = String.IsNullOrWhiteSpace(txtTitle.Text) ? CurrentReportName() : txtTitle.Text.Trim();
					// Math.Max maps an unset combo (-1) to index 0, which is manual refresh.
					tile.RefreshSeconds = intervals[Math.Max(0, cboInterval.Active)];
					tile.ColumnSpan = cboWidth.Active + 1;
					tile.RowSpan = cboHeight.Active + 1;
					return ResponseType.Ok;
				}
			}
			finally
			{
				// The modal registration is removed and the dialog hidden on every exit, including
				// cancel and exceptions.
				DialogBase.PopModalDialog(this, "DashboardTile");
				Hide();
			}
		}
	}
}
