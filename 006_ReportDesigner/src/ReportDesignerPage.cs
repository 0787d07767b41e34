/*
 * Hosts a docked designer page where the user picks data sources, checks fields, edits per-column
 * settings and filters, and sees a live preview of the resulting report. Checking fields, editing
 * settings or changing filters rebuilds the shared CustomReportQuery from the checked field nodes
 * and re-runs it, with the preview row limit sized to the results viewport. Saving copies the
 * checked nodes into the current CustomReport and commits it through an edit dialog, while export
 * and import move only the column settings through a zip archive holding columns.json. Panel
 * visibility is reported through a lock-free event, the dock layout is persisted to the designer
 * config file, and an edit flag decides whether closing asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using Glade;
using Gtk;

using MonoDevelop.Components.Docking;

using Newtonsoft.Json;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Visualization;
using Warehouse.ReportDesigner;

/// <summary>
/// Custom report designer.
/// </summary>
internal sealed class ReportDesignerPage : WbpBase
{
	#region Internal types
	/// <summary>
	/// Identifies dock panels for IsPanelVisible, SetPanelVisible and the visibility event; the
	/// mapping to dock items is in those switches, e.g. Results maps to the item holding the
	/// results viewport and Selected to the one holding the source selector.
	/// </summary>
	public enum PanelKind
	{
		Results = 0,
		AvailableFields = 1,
		Selected = 2,
		Preview = 3,
		Workflow = 4
	}

	/// <summary>
	/// Immutable event payload pairing a panel with its new visibility.
	/// </summary>
	public sealed class ViewVisibilityEventArgs : EventArgs
	{
		private readonly PanelKind mView;
		private readonly bool mVisibility;

		public ViewVisibilityEventArgs(PanelKind view, bool visibility)
		{
			this.mView = view;
			this.mVisibility = visibility;
		}

		public PanelKind GetView()
		{
			return this.mView;
		}

		public bool IsVisible()
		{
			return this.mVisibility;
		}
	}
	#endregion
	#region Events
	/// <summary>
	/// Backing delegate for the visibility event; it is changed only through the compare-exchange
	/// loops below and read once per raise with ?.Invoke, so a concurrent removal cannot null it
	/// between the check and the call.
	/// </summary>
	private EventHandler<ViewVisibilityEventArgs> m_VisibilityChanged;

	/// <summary>
	/// Adds a handler without a lock: it combines the value with the current delegate and retries
	/// if another thread replaced the field between the read and CompareExchange; delegates are
	/// immutable, so each attempt builds a fresh combined delegate.
	/// </summary>
	public void AddDockVisibilityHandler(EventHandler<ViewVisibilityEventArgs> value)
	{
		EventHandler<ViewVisibilityEventArgs> handler = this.m_VisibilityChanged;
		EventHandler<ViewVisibilityEventArgs> original;
		do {
			original = handler;
			EventHandler<ViewVisibilityEventArgs> desired = original + value;
			// CompareExchange returns the value it found; when that differs from original, the
			// loop repeats with the newer delegate.
			handler = System.Threading.Interlocked.CompareExchange(ref this.m_VisibilityChanged, desired, original);
		} while (handler != original);
	}

	/// <summary>
	/// Mirror of AddDockVisibilityHandler; removing a handler that was never added leaves the
	/// delegate unchanged, and removing the last one leaves the field null.
	/// </summary>
	public void RemoveDockVisibilityHandler(EventHandler<ViewVisibilityEventArgs> value)
	{
		EventHandler<ViewVisibilityEventArgs> handler = this.m_VisibilityChanged;
		EventHandler<ViewVisibilityEventArgs> original;
		do {
			original = handler;
			EventHandler<ViewVisibilityEventArgs> desired = original - value;
			handler = System.Threading.Interlocked.CompareExchange(ref this.m_VisibilityChanged, desired, original);
		} while (handler != original);
	}
	#endregion

	/// <summary>
	/// Page description.
	/// </summary>
	public override string PageDescription => @"custom_report_designer";

	/// <summary>
	/// Appends the report name in brackets once it is not blank, e.g. a report named Sales gives
	/// the translated designer title followed by [Sales].
	/// </summary>
	public override string PageTitle
	{
		get
		{
			if (string.IsNullOrWhiteSpace(this.currentReport.Name))
			{
				return Translator.GetString(@"custom_report_designer");
			}
			return string.Format(@"{0} [{1}]", Translator.GetString(@"custom_report_designer"), this.currentReport.Name);
		}
	}

	/// <summary>
	/// Accelerator path passed to FormHelper.TryHandleKeyPress for keys that reach this page.
	/// </summary>
	private static string AccelPath => StringResolver.GetString(-869276930);
	protected override bool PersistGridsState => false;

	/// <summary>
	/// Shows the license limitation notice only when no valid license is present; once the config
	/// flag is set, later calls return at once.
	/// </summary>
	private static void WarnLicenseLimitations()
	{
		if (ReportDesignerConfig.LicenseLimitationWarningDisplayed)
		{
			return;
		}
		StandardLicenseConsumer license = StandardLicenseConsumer.GetInstance();
		if (license != null && license.Status == LicenseConsumerStatus.Valid)
		{
			return;
		}
		LicenseChallengeChecker.Inform(Translator.GetString("reporter_license_limitations"));
		ReportDesignerConfig.LicenseLimitationWarningDisplayed = true;
	}

	/// <summary>
	/// Created in InitDockItems: dockItemSelected holds the results viewport, dockItemResult the
	/// source selector, dockItemPreview the field tree, dockItemFilter the filter panel and
	/// dockItemWorkflow the column settings editor.
	/// </summary>
	DockFrame dockFrame;
	DockItem dockItemResult;
	DockItem dockItemPreview;
	DockItem dockItemSelected;
	DockItem dockItemFilter;
	DockItem dockItemWorkflow;
	readonly TableResultView viewportResult = new TableResultView();
	readonly ReportFieldEditor viewSettings = new ReportFieldEditor();
	readonly ReportFilterPanel filterControlAdapter = new ReportFilterPanel();
	readonly ReportFieldCatalog fieldCatalog;
	readonly SourceSelectorPanel sourceSelector;
	readonly FieldTreePanel selectedFieldsManager;
	/// <summary>
	/// Query shared by preview, filter loading and the test run; RebuildFromNodes overwrites it
	/// from the checked nodes each time, and OnTestClicked swaps its Limit and Name for the
	/// duration of a run.
	/// </summary>
	readonly CustomReportQuery query;
	/// <summary>
	/// Loaded by id or created empty in the constructor; its Columns are overwritten from the
	/// checked nodes before save and export, and replaced by import.
	/// </summary>
	CustomReport currentReport;
	/// <summary>
	/// Passed unchanged to EditReportDialog when saving.
	/// </summary>
	readonly long? kindOfReport;
	/// <summary>
	/// Set by every user edit and not reset in this class; OnPageCloseRequested asks for
	/// confirmation only when it is set.
	/// </summary>
	bool changed;

	[Glade.Widget]
	private HBox hboReportDesignRoot;
	[Glade.Widget]
	private Alignment algDesigner;
	[Glade.Widget]
	private Button btnSave;
	[Glade.Widget]
	private Button btnClose;
	[Glade.Widget]
	private Button btnTest;
	[Glade.Widget]
	private Button btnImport;
	[Glade.Widget]
	private Button btnExport;
	[Glade.Widget]
	private Alignment algIcon;

	/// <summary>
	/// Passes report id -1, so the two-argument constructor takes its load branch and calls
	/// CustomReport.GetById with that id.
	/// </summary>
	public ReportDesignerPage()
		: this(new long?(-1L), default(long?))
	{
	}

	/// <summary>
	/// Builds the page in a fixed order: query and catalog, then one cloned source list shared by
	/// the field tree and source selector, then the Glade layout whose widgets later lines use,
	/// then dock items and event wiring, and only last the report load, so LoadCustomReport's
	/// refreshes find every panel and handler in place. A null id starts a new empty report.
	/// </summary>
	public ReportDesignerPage(long? reportId = default(long?), long? reportKind = default(long?))
	{
		query = new CustomReportQuery();
		fieldCatalog = new ReportFieldCatalog();
		// Both panels below receive this same list instance, so they work on one set of sources.
		availableFieldsSource = fieldCatalog.CloneSources();
		selectedFieldsManager = new FieldTreePanel(availableFieldsSource);
		sourceSelector = new SourceSelectorPanel(availableFieldsSource);
		kindOfReport = reportKind;
		// Populates the Glade.Widget fields; every button and container reference after this line
		// depends on it.
		ComponentHelper.LoadLocalGlade(this, StringResolver.GetString(-869274261), StringResolver.GetString(-869274286));
		KeyShortcuts.SetAccelPath(this.btnSave, FrmMain.AccelGroup, this.btnSave.Name);
		this.hboReportDesignRoot.KeyPressEvent += OnKeyPressed;
		// Escape and shortcut keys are handled whether they arrive at the root box or from the
		// hosting window.
		this.OuterKeyPressed += OnKeyPressed;
		this.btnSave.SetChildImage(FormHelper.LoadImage("save"), null);
		this.btnClose.SetChildImage(FormHelper.LoadImage("blue_delete"), null);
		this.btnTest.SetChildImage(FormHelper.LoadImage("analysis"), null);
		this.btnImport.SetChildImage(FormHelper.LoadImage("folder_2"), null);
		this.btnExport.SetChildImage(FormHelper.LoadImage("analysis"), null);
		Image img = FormHelper.LoadLocalImage("designer");
		img.Show();
		this.algIcon.Add(img);
		this.btnSave.Clicked += OnSaveClicked;
		this.btnClose.Clicked += OnCloseClicked;
		this.btnTest.Clicked += OnTestClicked;
		this.btnImport.Clicked += OnImportColumnsClicked;
		this.btnExport.Clicked += OnExportColumnsClicked;
		this.Add(this.hboReportDesignRoot);
		InitDockItems();
		// Each size allocation recomputes the preview row limit; Initialized and Realized do it
		// once through vp_Realized.
		this.viewportResult.GetVisualizer().SizeAllocated += OnResultsViewportSizeAllocated;
		this.viewportResult.GetVisualizer().Initialized += vp_Realized;
		this.viewportResult.GetVisualizer().Realized += vp_Realized;
		this.viewportResult.GetVisualizer().AllowColumnsReorder = true;
		this.viewportResult.GetVisualizer().ColumnsReordered += OnColumnsReordered;
		this.sourceSelector.AddListChanged(OnFilterListChanged);
		this.selectedFieldsManager.AddRowToggled(OnSelectedFieldsCheckToggled);
		// Selecting a tree node shows its column settings in the editor, and a null selection
		// passes null to the editor.
		this.selectedFieldsManager.AddSelectionChanged(delegate
		{
			FieldNode selectedNode = this.selectedFieldsManager.GetSelectedNode();
			this.viewSettings.LoadSettings((selectedNode == null) ? null : selectedNode.GetSettings());
		});
		this.viewSettings.PropertyChanged += viewSettings_PropertyChanged;
		this.viewSettings.AddRemovedHandler(OnSettingsFieldRemoved);
		this.filterControlAdapter.AddFiltersChanged(filterViewer_ListChanged);
		this.filterControlAdapter.AddFocusChanged(FilterViewerSelectedItemChanged);
		LocalizeActionButtons();
		WarnLicenseLimitations();
		if (reportId.HasValue)
		{
			this.currentReport = CustomReport.GetById(reportId.Value);
			this.LoadCustomReport();
			return;
		}
		this.currentReport = new CustomReport();
	}

	readonly List<FieldsSource> availableFieldsSource;

	/// <summary>
	/// Maps each saved column back to a field node and its source through the catalog, skipping
	/// columns that match nothing, and collects distinct sources in first-seen order, e.g. three
	/// columns from two sources give three nodes and two sources. Those feed the selector and tree
	/// before the preview and filter panel are rebuilt.
	/// </summary>
	void LoadCustomReport()
	{
		List<FieldNode> fieldNodes = new List<FieldNode>();
		List<FieldsSource> sources = new List<FieldsSource>();
		foreach (ColumnSettings columnSettings in this.currentReport.Columns)
		{
			FieldNode fieldNode;
			FieldsSource item = this.fieldCatalog.FindSourceForSettings(out fieldNode, columnSettings, availableFieldsSource);
			if (item != null && !(fieldNode == null))
			{
				fieldNodes.Add(fieldNode);
				if (!sources.Contains(item))
				{
					sources.Add(item);
				}
			}
		}
		this.fieldCatalog.AddLinkingSources(sources);
		this.sourceSelector.SetSources(sources);
		this.selectedFieldsManager.Populate(sources, fieldNodes);
		this.RefreshReportPreview();
		this.RefreshReportFilter();
	}

	/// <summary>
	/// Lets vp_Realized compute the limit only on the first Initialized or Realized event that
	/// finds it set.
	/// </summary>
	bool createLayoutOnShow = true;
	void
		OnResultsViewportSizeAllocated(object sender, SizeAllocatedArgs e)
	{
		this.SetUpNewLimit();
	}

	void vp_Realized(object sender, EventArgs e)
	{
		if (!this.createLayoutOnShow)
		{
			return;
		}
		this.SetUpNewLimit();
		this.createLayoutOnShow = false;
	}

	/// <summary>
	/// Keeps settings indexes in step when a preview column is dragged: both columns are found by
	/// property name in the result, the checked nodes sorted by Index are searched for the ones
	/// holding those fields, the dragged node takes the target's old index and the nodes from the
	/// target up to it shift one slot. E.g. indexes 0..3 with target at 1 and source at 3 give the
	/// source 1, while the former 1 and 2 become 2 and 3.
	/// </summary>
	void OnColumnsReordered(object sender, ColumnReorderEventArgs e)
	{
		int indexA;
		int indexB;
		DataQueryResult dataQueryResult = this.viewportResult.GetQueryResult();
		// With no result loaded there are no columns to map, so the drag leaves the settings
		// unchanged.
		if (dataQueryResult?.Result == null)
		{
			return;
		}
		IList<string> columns = dataQueryResult.Columns.Select(column => column.Name).ToList();
		indexA = columns.IndexOf(e.TargetColumn.ListCell.PropertyName);
		indexB = columns.IndexOf(e.SourceColumn.ListCell.PropertyName);
		DbField dbFieldA = dataQueryResult.Columns[indexA].Field;
		DbField dbFieldB = dataQueryResult.Columns[indexB].Field;
		List<FieldNode> list = this.selectedFieldsManager.GetCheckedNodes().OrderBy(f => f.GetSettings().Index).ToList();
		int a = list.IndexOf(f => f.GetSettings().Fields.Any(dbField => dbField == dbFieldA));
		int b = list.IndexOf(f => f.GetSettings().Fields.Any(dbField => dbField == dbFieldB));
		int? origin = list[a].GetSettings().Index;
		if (a < b)
		{
			for (int i = a; i < b; i++)
			{
				list[i].GetSettings().Index = list[i + 1].GetSettings().Index;
			}
		}
		else
		{
			for (int i = a; i > b; i--)
			{
				list[i].GetSettings().Index = list[i - 1].GetSettings().Index;
			}
		}
		list[b].GetSettings().Index = origin;
	}

	/// <summary>
	/// Sets the translated captions of the five action buttons.
	/// </summary>
	private void LocalizeActionButtons()
	{
		this.btnSave.SetChildLabelText(Translator.GetString(StringResolver.GetString(-869285480)), false);
		this.btnClose.SetChildLabelText(Translator.GetString(StringResolver.GetString(-869282919)), false);
		this.btnTest.SetChildLabelText(Translator.GetString(StringResolver.GetString(-869276702)), false);
		this.btnImport.SetChildLabelText(Translator.GetString(StringResolver.GetString(-869276675)), false);
		this.btnExport.SetChildLabelText(Translator.GetString(StringResolver.GetString(-869276726)), false);
	}

	/// <summary>
	/// Sizes the preview limit to two fewer than the rows fitting in the viewport, with a floor of
	/// 5, and re-runs the preview only when the limit changes; e.g. 20 visible rows give 18, and 4
	/// give 5. Until the visualizer is realized it returns without touching the limit.
	/// </summary>
	private void SetUpNewLimit()
	{
		if (!this.viewportResult.GetVisualizer().IsRealized)
		{
			return;
		}
		int? limit = this.query.Limit;
		int? limit2 = this.query.Limit = Math.Max(this.viewportResult.GetVisualizer().MaxRowsInWindow - 2, 5);
		// Lifted nullable comparison: both value and null-ness must match for the limit to count
		// as unchanged, so a change from null to a number refreshes.
		if (!(limit.GetValueOrDefault() == limit2.GetValueOrDefault() & (limit != null) == (limit2 != null)))
		{
			this.RefreshReportPreview();
		}
	}

	/// <summary>
	/// Passes the selector's current sources and the change to the field tree and marks the report
	/// edited; no preview refresh happens here.
	/// </summary>
	void OnFilterListChanged(object sender, ListChangedEventArgs e)
	{
		this.selectedFieldsManager.OnSourcesChanged(this.sourceSelector.GetSelectedSources(), e);
		this.changed = true;
	}

	/// <summary>
	/// When a field is checked, its aggregation is aligned with the others: a plain field joining
	/// an aggregated set gets Max, and an aggregated field applies LimitAggregationType to every
	/// checked field. Unchecking skips this, and both cases refresh preview and filters.
	/// </summary>
	void OnSelectedFieldsCheckToggled(object o, ToggledArgs args)
	{
		if (this.selectedFieldsManager.IsPathChecked(args.Path))
		{
			FieldNode fieldNode = this.selectedFieldsManager.GetNodeByPath(args.Path);
			if (fieldNode != null && fieldNode.GetSettings() != null)
			{
				if (fieldNode.GetSettings().Aggregation == AggregationType.None)
				{
					if (this.selectedFieldsManager.GetCheckedNodes().Any(item => item.GetSettings().Aggregation != AggregationType.None))
					{
						fieldNode.GetSettings().Aggregation = AggregationType.Max;
					}
				}
				else
				{
					this.LimitAggregationType(fieldNode.GetSettings().Aggregation);
				}
			}
		}
		this.RefreshReportPreview();
		this.RefreshReportFilter();
		this.changed = true;
	}

	/// <summary>
	/// Copies the editor's settings back into the selected node. Aggregation, Visibility, Function
	/// and UserFilterable changes refresh only the filter panel; other properties also re-run the
	/// preview, and a ConstantAggregation change first re-applies the aggregation rule and warns
	/// when it returns false.
	/// </summary>
	void viewSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		FieldNode fieldNode = this.selectedFieldsManager.GetSelectedNode();
		if (fieldNode == null)
		{
			return;
		}
		fieldNode.SetSettings(this.viewSettings.CollectSettings());
		if (e.PropertyName != "Aggregation" && e.PropertyName != "Visibility" && e.PropertyName != "Function" && e.PropertyName != "UserFilterable")
		{
			if (e.PropertyName == "ConstantAggregation" && !this.LimitAggregationType(fieldNode.GetSettings().Aggregation))
			{
				MessageError.ShowDialog(Translator.GetString("custom_report_designer_nonconstant_aggregation_with_constant_aggregations"), ErrorSeverity.Warning, null, MessageButtons.Ok);
			}
			this.RefreshReportPreview();
		}
		this.RefreshReportFilter();
		this.changed = true;
	}

	/// <summary>
	/// Unchecks the node selected in the tree when the editor removes its field.
	/// </summary>
	void OnSettingsFieldRemoved(object sender, EventArgs e)
	{
		FieldNode selectedNode = this.selectedFieldsManager.GetSelectedNode();
		this.selectedFieldsManager.SetNodeChecked(selectedNode, false);
		this.changed = true;
	}

	/// <summary>
	/// Filter rows are matched to _List positions, so e.NewIndex picks both the node and its
	/// filter; the filter's column-visible flag becomes AlwaysVisible or AlwaysInvisible on the
	/// node, and a selected node is reloaded into the editor on its Column page.
	/// </summary>
	void filterViewer_ListChanged(object sender, ListChangedEventArgs e)
	{
		List<FieldNode> list = this._List();
		// An index past the node list is ignored rather than indexing out of range.
		if (list.Count <= e.NewIndex)
		{
			return;
		}
		FieldNode fieldNode = list[e.NewIndex];
		ReportFilterBase reportFilterBase = this.filterControlAdapter.GetFilters()[e.NewIndex];
		fieldNode.GetSettings().Visibility = (reportFilterBase.ColumnVisible ? VisibilityType.AlwaysVisible : VisibilityType.AlwaysInvisible);
		if (ReferenceEquals(this.selectedFieldsManager.GetSelectedNode(), fieldNode))
		{
			this.viewSettings.LoadSettings(fieldNode.GetSettings());
			this.viewSettings.ActivePage = ReportFieldEditor.EditorPage.Column;
		}
		this.RefreshReportPreview();
		this.changed = true;
	}

	/// <summary>
	/// Selects the tree node for the focused filter and opens the editor's Filter page. The index
	/// is matched against only user-filterable nodes: with A, B (not filterable) and C, index 1
	/// picks C.
	/// </summary>
	void FilterViewerSelectedItemChanged(object sender, ListChangedEventArgs e)
	{
		List<FieldNode> list = this._List();
		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (!list[i].GetSettings().UserFilterable)
			{
				list.RemoveAt(i);
			}
		}
		if (list.Count <= e.NewIndex)
		{
			return;
		}
		FieldNode fieldNode = list[e.NewIndex];
		this.selectedFieldsManager.SelectNode(fieldNode);
		this.viewSettings.ActivePage = ReportFieldEditor.EditorPage.Filter;
	}

	/// <summary>
	/// Checked nodes in Index order, without nodes whose settings have no database fields; both
	/// filter handlers index into this list.
	/// </summary>
	List<FieldNode> _List()
	{
		List<FieldNode> list = (from item in this.selectedFieldsManager.GetCheckedNodes()
					   orderby item.GetSettings().Index
					   select item).ToList<FieldNode>();
		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (list[i].GetSettings().Fields.Length == 0)
			{
				list.RemoveAt(i);
			}
		}
		return list;
	}

	/// <summary>
	/// Enforces one aggregation mode across checked fields: if any has a constant aggregation or
	/// the new value is an aggregation, every plain field becomes Max; otherwise all are cleared to
	/// None. Returns false only when a constant aggregation exists and the new value is None, e.g.
	/// switching one field off while another keeps a constant aggregation; the fields stay
	/// aggregated.
	/// </summary>
	bool LimitAggregationType(AggregationType newAggregation)
	{
		FieldNode[] selected = this.selectedFieldsManager.GetCheckedNodes();
		bool hasConstantAggregation = false;
		foreach (FieldNode fieldNode in selected)
		{
			if (fieldNode.GetSettings().Aggregation != AggregationType.None && fieldNode.GetSettings().ConstantAggregation)
			{
				hasConstantAggregation = true;
				break;
			}
		}
		if (hasConstantAggregation || newAggregation != AggregationType.None)
		{
			foreach (FieldNode fieldNode in selected)
			{
				if (fieldNode.GetSettings().Aggregation == AggregationType.None)
				{
					fieldNode.GetSettings().Aggregation = AggregationType.Max;
				}
			}
		}
		else
		{
			foreach (FieldNode fieldNode in selected)
			{
				fieldNode.GetSettings().Aggregation = AggregationType.None;
			}
		}
		return !hasConstantAggregation || newAggregation != AggregationType.None;
	}

	/// <summary>
	/// Enables Save and Test only when some checked field has database fields and is neither
	/// AlwaysInvisible nor SelectableAndInvisible. With such a field the query is rebuilt from all
	/// checked nodes and executed inside a ThreadScope under the current limit; otherwise the
	/// viewport is given a null result.
	/// </summary>
	void RefreshReportPreview()
	{
		FieldNode[] selected = this.selectedFieldsManager.GetCheckedNodes();
		bool hasVisibleField = false;
		foreach (FieldNode fieldNode in selected)
		{
			ColumnSettings columnSettings = fieldNode.GetSettings();
			if (columnSettings.Fields.Length != 0 && columnSettings.Visibility != VisibilityType.AlwaysInvisible && columnSettings.Visibility != VisibilityType.SelectableAndInvisible)
			{
				hasVisibleField = true;
				break;
			}
		}
		this.btnSave.Sensitive = hasVisibleField;
		this.btnTest.Sensitive = hasVisibleField;
		DataQueryResult resultDataTable = null;
		if (hasVisibleField)
		{
			this.query.RebuildFromNodes(selected, true);
			using (ThreadScope threadScope = new ThreadScope())
			{
				resultDataTable = this.query.ExecuteReport(this.query.GetDataQuery());
			}
		}
		this.viewportResult.SetQueryResult(resultDataTable);
	}

	/// <summary>
	/// Loads the rebuilt query's filters and its first ordering, or null if it has none, into the
	/// filter panel; with nothing checked an empty filter set is loaded.
	/// </summary>
	void RefreshReportFilter()
	{
		FieldNode[] selected = this.selectedFieldsManager.GetCheckedNodes();
		if (selected.Length != 0)
		{
			this.query.RebuildFromNodes(selected, true);
			this.filterControlAdapter.LoadFilters(this.query.Filters, this.query.Orders.FirstOrDefault());
			return;
		}
		this.filterControlAdapter.LoadFilters(new FilterBase[0], null);
	}

	/// <summary>
	/// Records each item's visibility by id, then hides it; calling this twice without a restore
	/// overwrites the record with all-hidden values.
	/// </summary>
	public void SaveDockVisibility()
	{
		foreach (DockItem dockItem in this.dockFrame.GetItems())
		{
			this.dockingFlags[dockItem.Id] = dockItem.Visible;
			dockItem.Visible = false;
		}
	}

	/// <summary>
	/// Only items recorded by SaveDockVisibility are changed; others keep their current visibility.
	/// </summary>
	public void RestoreDockVisibility()
	{
		foreach (DockItem dockItem in this.dockFrame.GetItems())
		{
			bool visible;
			if (this.dockingFlags.TryGetValue(dockItem.Id, out visible))
			{
				dockItem.Visible = visible;
			}
		}
	}

	private readonly IDictionary<string, bool> dockingFlags = new Dictionary<string, bool>();

	/// <summary>
	/// Values outside the enum return false.
	/// </summary>
	public bool IsPanelVisible(PanelKind type)
	{
		switch (type)
		{
		case PanelKind.Results:
			return this.dockItemSelected.Visible;
		case PanelKind.AvailableFields:
			return this.dockItemFilter.Visible;
		case PanelKind.Selected:
			return this.dockItemResult.Visible;
		case PanelKind.Preview:
			return this.dockItemPreview.Visible;
		case PanelKind.Workflow:
			return this.dockItemWorkflow.Visible;
		default:
			return false;
		}
	}

	/// <summary>
	/// Values outside the enum are ignored.
	/// </summary>
	public void SetPanelVisible(PanelKind type, bool visibility)
	{
		switch (type)
		{
		case PanelKind.Results:
			this.dockItemSelected.Visible = visibility;
			return;
		case PanelKind.AvailableFields:
			this.dockItemFilter.Visible = visibility;
			return;
		case PanelKind.Selected:
			this.dockItemResult.Visible = visibility;
			return;
		case PanelKind.Preview:
			this.dockItemPreview.Visible = visibility;
			return;
		case PanelKind.Workflow:
			this.dockItemWorkflow.Visible = visibility;
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Creates the five dock items; later items take DefaultLocation from earlier item ids
	/// (selector left of results, field tree below the selector, settings editor left of the filter
	/// panel), so they must be created in this order. Each VisibleChanged raises the page event
	/// with its PanelKind, and the saved layout is applied before the frame is shown.
	/// </summary>
	private void InitDockItems()
	{
		this.dockFrame = new DockFrame();
		this.dockItemSelected = this.dockFrame.AddItem("Results");
		this.dockItemSelected.Label = Translator.GetString("resulting_report");
		this.dockItemSelected.Content = this.viewportResult;
		this.dockItemSelected.Expand = true;
		this.dockItemSelected.VisibleChanged += new EventHandler(this.OnResultsVisibilityChanged);
		this.dockItemResult = this.dockFrame.AddItem(StringResolver.GetString(-869277467));
		this.dockItemResult.Label = Translator.GetString(StringResolver.GetString(-869277467));
		this.dockItemResult.Content = this.sourceSelector;
		this.dockItemResult.DefaultLocation = this.dockItemSelected.Id + "/Left";
		this.dockItemResult.DefaultHeight = 330;
		this.dockItemResult.VisibleChanged += new EventHandler(this.OnSelectedVisibilityChanged);
		this.dockItemPreview = this.dockFrame.AddItem(StringResolver.GetString(-869277503));
		this.dockItemPreview.Label = Translator.GetString(StringResolver.GetString(-869277503));
		this.dockItemPreview.Content = this.selectedFieldsManager;
		this.dockItemPreview.DefaultLocation = this.dockItemResult.Id + "/Bottom";
		this.dockItemPreview.DefaultHeight = 330;
		this.dockItemPreview.VisibleChanged += new EventHandler(this.OnPreviewVisibilityChanged);
		this.dockItemFilter = this.dockFrame.AddItem("AvailableFields");
		this.dockItemFilter.Label = Translator.GetString("field_filter");
		this.dockItemFilter.Content = this.filterControlAdapter;
		this.dockItemFilter.DefaultWidth = 400;
		this.dockItemFilter.VisibleChanged += delegate(object sender, EventArgs args)
		{
			this.m_VisibilityChanged?.Invoke(this,
				new ViewVisibilityEventArgs(PanelKind.AvailableFields, this.dockItemFilter.Visible));
		};
		this.dockItemWorkflow = this.dockFrame.AddItem("Workflow");
		this.dockItemWorkflow.Label = Translator.GetString("workflow");
		this.dockItemWorkflow.Content = this.viewSettings;
		this.dockItemWorkflow.DefaultLocation = this.dockItemFilter.Id + "/Left";
		this.dockItemWorkflow.DefaultWidth = 400;
		this.dockItemWorkflow.VisibleChanged += this.OnWorkflowVisibilityChanged;
		this.algDesigner.Add(this.dockFrame);
		this.ActivateLastLayout();
		this.dockFrame.Show();
	}

	/// <summary>
	/// Loads saved layouts from the config file and switches to the layout named Normal, creating
	/// it first if the file has none.
	/// </summary>
	private void ActivateLastLayout()
	{
		this.dockFrame.LoadWorkstationLayouts(ReportDesignerConfig.DockLayoutFile);
		if (!this.dockFrame.HasLayout("Normal"))
		{
			this.dockFrame.CreateLayout("Normal", false);
		}
		this.dockFrame.CurrentLayout = "Normal";
	}

	/// <summary>
	/// Deletes the current layout and saves the file without it, so ActivateLastLayout finds no
	/// Normal and creates it again.
	/// </summary>
	public void ResetDockLayout()
	{
		this.dockFrame.DeleteLayout(this.dockFrame.CurrentLayout);
		this.dockFrame.SaveWorkstationLayouts(ReportDesignerConfig.DockLayoutFile);
		this.ActivateLastLayout();
	}

	/// <summary>
	/// Determine what to do on form close.
	/// </summary>
	protected override void OnPageClose()
	{
		// The layout is saved before the items are set to AutoHide, so the stored layout keeps the
		// arrangement the user had.
		this.dockFrame.SaveWorkstationLayouts(ReportDesignerConfig.DockLayoutFile);
		foreach (DockItem dockItem in this.dockFrame.GetItems())
		{
			dockItem.Status = DockItemStatus.AutoHide;
		}
		base.OnPageClose();
	}

	/// <summary>
	/// Saving needs a valid license, else a warning naming the product is shown. The checked nodes
	/// are copied into the report's columns before the edit dialog opens; only an Ok response
	/// commits the report, rebuilds the reports menu, saves the layout and flushes CustomReport,
	/// and the dialog is disposed on every path.
	/// </summary>
	private void OnSaveClicked(object sender, EventArgs args)
	{
		if (StandardLicenseConsumer.GetInstance().Status != LicenseConsumerStatus.Valid)
		{
			MessageError.ShowDialog(string.Format(Translator.GetString("custom_report_designer_displaying_disabled"), DataHelper.ProductName), ErrorSeverity.Warning, null, MessageButtons.Ok);
			return;
		}
		FieldNode[] selected = this.selectedFieldsManager.GetCheckedNodes();
		this.currentReport.SetColumnsFromNodes(selected);
		EditReportDialog editReportDialog = new EditReportDialog(this.currentReport, this.kindOfReport);
		try
		{
			if (editReportDialog.Run() != ResponseType.Ok)
			{
				return;
			}
			editReportDialog.BuildReport().CommitChanges();
			MenuIntegration.ReinitializeReportsStructure();
			// Saves the dock layout once the report is committed and the reports menu rebuilt.
			this.dockFrame.SaveWorkstationLayouts(ReportDesignerConfig.DockLayoutFile);
			CustomReport.Flush();
		}
		finally
		{
			editReportDialog.Dispose();
		}
	}

	private void OnCloseClicked(object sender, EventArgs args)
	{
		RequestClose();
	}

	/// <summary>
	/// Imports column setting.
	/// </summary>
	private void OnImportColumnsClicked(object sender, EventArgs args)
	{
		// Starts in the last export folder if it still exists, otherwise in the personal folder.
		string initialFolderName = Directory.Exists(ReportDesignerConfig.Addin.LastCustomReportExportFolder) ? ReportDesignerConfig.Addin.LastCustomReportExportFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		FileChooserFilter fileFilter = new FileChooserFilter
		{
			Name = StringResolver.GetString(-869277215),
			FileMasks = new[]
			{
				"*.zip",
			}
		};
		string fileName;
		if (!PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString(StringResolver.GetString(-869277241)), initialFolderName, out fileName, new[] { fileFilter }))
		{
			return;
		}
		// The folder is remembered before reading, so it is kept even if the import fails.
		ReportDesignerConfig.Addin.LastCustomReportExportFolder = System.IO.Path.GetDirectoryName(fileName);
		try
		{
			ColumnSettings[] columns = null;
			using (FileStream stream = File.OpenRead(fileName))
			{
				using (ZipFile zip = new ZipFile(stream))
				{
					// Every file entry is scanned and only those named columns.json are read as
					// UTF-8 JSON of column settings; a later entry with that name replaces an
					// earlier one.
					foreach (ZipEntry entry in zip)
					{
						if (!entry.IsFile)
						{
							continue;
						}
						if (entry.Name == "columns.json")
						{
							byte[] data = zip.GetInputStream(entry).ToArray();
							columns = JsonConvert.DeserializeObject<ColumnSettings[]>(Encoding.UTF8.GetString(data));
						}
						zip.IsStreamOwner = true;
					}
				}
			}
			// An archive without that entry throws, so the catch below shows the import error
			// dialog.
			if (columns == null)
			{
				throw new Exception();
			}
			// Imported columns replace the report's columns, and LoadCustomReport rebuilds
			// sources, tree, preview and filters from them.
			this.currentReport.Columns = columns;
			this.fieldCatalog.AssignIndexes();
			this.LoadCustomReport();
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.GetString(-869277430)), ErrorSeverity.Error, ex, MessageButtons.Ok);
		}
	}

	/// <summary>
	/// Exporting needs a valid license. The default file name is the report name with spaces turned
	/// into underscores, or UntitledReport, e.g. Monthly Sales gives Monthly_Sales.zip; the archive
	/// holds one entry, columns.json, with the checked columns as UTF-8 JSON at compression level
	/// 9.
	/// </summary>
	private void OnExportColumnsClicked(object sender, EventArgs args)
	{
		StandardLicenseConsumer license = StandardLicenseConsumer.GetInstance();
		if (license == null || license.Status != LicenseConsumerStatus.Valid)
		{
			LicenseChallengeChecker.Inform(Translator.GetString("custom_report_designer_save_disabled"));
			return;
		}
		string initialFolderName = Directory.Exists(ReportDesignerConfig.Addin.LastCustomReportExportFolder) ? ReportDesignerConfig.Addin.LastCustomReportExportFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		FileChooserFilter fileFilter = new FileChooserFilter
		{
			Name = StringResolver.GetString(-869277215),
			FileMasks = new[]
			{
				"*.zip",
			}
		};
		string fileName = null;
		string initialFileName = string.IsNullOrWhiteSpace(this.currentReport.Name) ? "UntitledReport" : this.currentReport.Name.Replace(' ', '_');
		if (!PresentationDomain.OSIntegration.ChooseFileForSave(
			Translator.GetString("custom_report_designer_choose_file"),
			initialFolderName,
			initialFileName + ".zip",
			out fileName,
			new[] { fileFilter }))
		{
			return;
		}
		ReportDesignerConfig.Addin.LastCustomReportExportFolder = System.IO.Path.GetDirectoryName(fileName);
		FieldNode[] selected = this.selectedFieldsManager.GetCheckedNodes();
		// Columns are taken from the checked nodes just before serializing, so edits not yet saved
		// are exported too.
		this.currentReport.SetColumnsFromNodes(selected);
		try
		{
			string jsonColumns = JsonConvert.SerializeObject(this.currentReport.Columns);
			byte[] buffer = Encoding.UTF8.GetBytes(jsonColumns);
			using (FileStream fileStream = File.Create(fileName))
			{
				using (ZipOutputStream zip = new ZipOutputStream(fileStream))
				{
					zip.SetLevel(9);
					zip.PutNextEntry(new ZipEntry("columns.json")
					{
						IsUnicodeText = true,
						Size = buffer.Length,
					});
					// The 4096-byte buffer only sets the copy chunk size; the entry Size was
					// already set from the full JSON length.
					byte[] bufferPut = new byte[4096];
					using (MemoryStream source = new MemoryStream(buffer))
					{
						StreamUtils.Copy(source, zip, bufferPut);
					}
					zip.CloseEntry();
					zip.IsStreamOwner = true;
				}
			}
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString("custom_report_designer_save_failed"), ErrorSeverity.Error, ex, MessageButtons.Ok);
		}
	}

	/// <summary>
	/// Executes the requested query.
	/// </summary>
	private void OnTestClicked(object sender, EventArgs e)
	{
		// Runs the full report in its own result page: the limit is lifted and the name replaced,
		// the filter dialog asks for parameters, and Ok executes the report into a
		// WbpReportResult. The finally block restores Limit and Name whether the dialog is
		// cancelled or execution throws, so the preview keeps its row cap.
		int? previewLimit = this.query.Limit;
		string name = this.query.Name;
		WbpReportResult wbp;
		try
		{
			FieldNode[] collection = this.selectedFieldsManager.GetCheckedNodes();
			this.query.Limit = null;
			this.query.Name = Translator.GetString(StringResolver.GetString(-869277281));
			this.query.RebuildFromNodes(collection, true);
			using (ReportFilter reportFilter = new ReportFilter(this.query))
			{
				if (reportFilter.Run() != ResponseType.Ok)
				{
					return;
				}
				DataQueryResult dataQueryResult = reportFilter.ExecuteReport(false);
				// When the last result view is preserved, the stored view state for this report
				// type is set to an empty settings collection before the result page is built.
				if (BusinessDomain.AppConfiguration.PreserveLastReportResultView)
				{
					ReportViewState.SetByClass(this.query.ReportType, new VisualizerSettingsCollection());
				}
				wbp = new WbpReportResult(dataQueryResult, this.query)
				{
					Title = reportFilter.Title,
					ReportTypeName = StringResolver.GetString(-869277281)
				};
			}
		}
		finally
		{
			this.query.Limit = previewLimit;
			this.query.Name = name;
		}
		// wbp is definitely assigned here because the cancel path returns from inside the try.
		PresentationDomain.MainForm.AddNewPage(wbp, false);
	}

	/// <summary>
	/// Key is pressed.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The <see cref="KeyPressEventArgs" /> instance containing the event data.</param>
	private void OnKeyPressed(object sender, KeyPressEventArgs args)
	{
		// Escape goes through the normal close request, so the unsaved-changes prompt still
		// applies.
		if (args.Event.Key == Gdk.Key.Escape)
		{
			RequestClose();
			return;
		}
		FormHelper.TryHandleKeyPress(sender, args, ReportDesignerPage.AccelPath);
	}

	/// <summary>
	/// Closing arbitrary report page.
	/// </summary>
	protected override void OnPageCloseRequested(object sender, WorkBookPageCloseArgs e)
	{
		// Unedited pages close without asking. A stored report (Id 0 or above) asks whether to
		// keep the changes; a new one asks only while Save is enabled. Any response other than Ok
		// cancels the close, and CustomReport.Flush runs for every edited page, cancelled or not.
		if (!this.changed)
		{
			return;
		}
		if (this.currentReport.Id >= 0L)
		{
			MessageOkCancel dialog = new MessageOkCancel(Translator.GetString("updating_existing_custom_report_warning"), string.Empty, Translator.GetString("keep_changes"), StringResolver.GetString(-869284910));
			try
			{
				if (dialog.Run() != ResponseType.Ok)
				{
					e.Canceled = true;
				}
			}
			finally
			{
				dialog.Dispose();
			}
		}
		else if (this.btnSave.Sensitive)
		{
			MessageOkCancel dialog2 = new MessageOkCancel(Translator.GetString("custom_report_designer_close_question"), string.Empty, Translator.GetString("close"), StringResolver.GetString(-869284910));
			try
			{
				if (dialog2.Run() != ResponseType.Ok)
				{
					e.Canceled = true;
				}
			}
			finally
			{
				dialog2.Dispose();
			}
		}
		CustomReport.Flush();
	}

	/// <summary>
	/// Each of these handlers reports its dock item's new Visible value with the matching
	/// PanelKind; the filter item does the same through an anonymous handler in InitDockItems.
	/// </summary>
	private void OnResultsVisibilityChanged(object sender, EventArgs args)
	{
		this.m_VisibilityChanged?.Invoke(this,
			new ViewVisibilityEventArgs(PanelKind.Results, this.dockItemSelected.Visible));
	}

	private void OnSelectedVisibilityChanged(object sender, EventArgs args)
	{
		this.m_VisibilityChanged?.Invoke(this,
			new ViewVisibilityEventArgs(PanelKind.Selected, this.dockItemResult.Visible));
	}

	private void OnPreviewVisibilityChanged(object sender, EventArgs args)
	{
		this.m_VisibilityChanged?.Invoke(this,
			new ViewVisibilityEventArgs(PanelKind.Preview, this.dockItemPreview.Visible));
	}

	private void OnWorkflowVisibilityChanged(object sender, EventArgs args)
	{
		this.m_VisibilityChanged?.Invoke(this,
			new ViewVisibilityEventArgs(PanelKind.Workflow, this.dockItemWorkflow.Visible));
	}
}
