/*
 * Hosts a table of report filter rows plus an optional sort-by row, and forwards their events.
 * LoadFilters tears down the previous rows by unhooking handlers and destroying widgets. It then
 * builds one three-column row for each filter that yields a ReportFilterBase, adds a sort row when
 * an order is given, and calls UpdateUi to show either the table or the empty-state label. Column
 * visibility toggles are raised again through ListChanged as ItemChanged. Focus moving inside a
 * filter's entry widget is raised again through ListChangedInternal as Reset. Both events carry
 * the filter's index in load order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Presentation.Reporting;

/// <summary>
/// The panel shows exactly one child. It is the scrolled filter table when there are filters or a sort
/// order, and a "No settings" label when there are neither.
/// </summary>
internal sealed class ReportFilterPanel : VBox
{
	readonly Table table;
	readonly ScrolledWindow scrolled;
	readonly Label lblNoReportFilters;

	// ListChanged event is raised when:
	// 1) column visibility is toggled in a filter control
	event ListChangedEventHandler ListChanged;
	// ListChangedInternal event is raised when:
	// 1) focus is changed in filter control
	event ListChangedEventHandler ListChangedInternal;
	/// <summary>
	/// The sort row is not in this list, so event indexes count filter rows only.
	/// </summary>
	readonly List<ReportFilterBase> reportFilters = new List<ReportFilterBase> ();
	/// <summary>
	/// Holds at most one sort row; it is null when the last loaded order was null.
	/// </summary>
	ReportSortBy reportSortBy;

	public ReportFilterPanel () : base ()
	{
		table = new Table (1, 1, false);
		var viewport = new Viewport { ShadowType = ShadowType.None };
		viewport.Add (table);
		scrolled = new ScrolledWindow { viewport };
		scrolled.ShowAll ();
		lblNoReportFilters = new Label {
			Markup = new PangoStyle {
				Italic = true,
				Text = Translator.GetString ("No settings are available."),
			},
			Ellipsize = Pango.EllipsizeMode.End,
		};
		lblNoReportFilters.Show ();
		// Packs the empty-state label from the start, since no filters are loaded yet.
		UpdateUi ();
	}

	public ReportFilterBase[] GetFilters ()
	{
		return reportFilters.ToArray ();
	}

	public DbField GetOrderBy ()
	{
		// Returns default(DbField) when there is no sort row.
		return reportSortBy != null ? reportSortBy.OrderBy : default (DbField);
	}

	public void AddFiltersChanged (ListChangedEventHandler onListChanged)
	{
		ListChanged += onListChanged;
	}

	public void RemoveFiltersChanged (ListChangedEventHandler onListChanged)
	{
		ListChanged -= onListChanged;
	}

	public void AddFocusChanged (ListChangedEventHandler onListChanged)
	{
		ListChangedInternal += onListChanged;
	}

	public void RemoveFocusChanged (ListChangedEventHandler onListChanged)
	{
		ListChangedInternal -= onListChanged;
	}

	void UpdateUi ()
	{
		// Only the single packed child is removed; scrolled and the label stay in fields so either
		// can be packed again.
		if (Children.Length > 0) {
			Remove (Children [0]);
		}
		if (reportFilters.Count > 0 || reportSortBy != null) {
			PackStart (scrolled, true, true, 0);
		} else {
			PackStart (lblNoReportFilters, true, true, 0);
		}
	}

	public void LoadFilters (IEnumerable<FilterBase> filters, Order order)
	{
		// Remove all control records
		foreach (ReportFilterBase item in reportFilters) {
			item.ColumnVisibilityToggled -= ItemOnColumnVisibilityToggled;
		}
		reportFilters.Clear ();
		// Iterates backwards so each index stays valid as Remove shrinks Children. Handlers are
		// detached before Destroy so destroyed rows raise no more events.
		for (int row = table.Children.Length - 1; row >= 0; row--) {
			Widget widget = table.Children [row];
			table.Remove (widget);
			var container = widget as Gtk.Container;
			if (container != null) {
				container.FocusChildSet -= ReportFilters_FocusChildSet;
			}
			widget.Destroy ();
		}
		// Row 0 stays empty. The first entry attaches at NRows = 1, the table grows to 2 rows, and
		// the next entry attaches at row 2.
		table.NRows = 1;
		foreach (FilterBase filter in filters) {
			AddReportEntry (filter);
		}
		// Add 'sort by'
		reportSortBy = null;
		// reportSortBy was reset just above. Without that reset, a second LoadFilters with an
		// order would throw in AddReportSortBy.
		if (order != null) {
			AddReportSortBy (new ReportSortBy (order));
		}
		// Newly attached GTK widgets are hidden until shown.
		table.ShowAll ();
		UpdateUi ();
	}

	ReportFilterBase AddReportEntry (FilterBase filter)
	{
		// A filter without widgets of its own gets no row.
		ReportFilterBase reportFilter = ReportFilterBase.CreateFromFilterBase (filter);
		// Filters that yield null are skipped, so they take no row and no index.
		return reportFilter == null ? null : AddReportEntry (reportFilter);
	}

	ReportFilterBase AddReportEntry (ReportFilterBase filter)
	{
		reportFilters.Add (filter);
		// A 4-pixel spacer column between the label and the entry.
		var box = new VBox { WidthRequest = 4 };
		uint gridRowStart = table.NRows;
		// Label goes in column 0, spacer in column 1, and the entry in column 2, the only column
		// that expands horizontally; each row gets 1 pixel of vertical padding.
		table.Attach (filter.Label, 0, 1, gridRowStart, gridRowStart + 1,
			AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		table.Attach (box, 1, 2, gridRowStart, gridRowStart + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		table.Attach (filter.EntryWidget, 2, 3, gridRowStart, gridRowStart + 1,
			AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		// The cast below assumes EntryWidget is a Gtk.Container and throws otherwise.
		filter.ColumnVisibilityToggled += ItemOnColumnVisibilityToggled;
		((Gtk.Container)filter.EntryWidget).FocusChildSet += ReportFilters_FocusChildSet;
		return filter;
	}

	void ReportFilters_FocusChildSet (object sender, FocusChildSetArgs args)
	{
		// GTK also raises FocusChildSet with a null widget when focus leaves the container; that
		// case is ignored.
		if (args.Widget == null) {
			return;
		}

		var handler = ListChangedInternal;
		if (handler == null) {
			return;
		}

		int idx = -1;
		for (int i = 0; i < reportFilters.Count; ++i) {
			// Matches on the entry widget because the sender is the container, not the filter
			// object.
			if (reportFilters [i].EntryWidget == sender) {
				idx = i;
				break;
			}
		}
		if (idx < 0) {
			return;
		}

		handler (this, new ListChangedEventArgs (ListChangedType.Reset, idx));
	}

	void ItemOnColumnVisibilityToggled (object sender, EventArgs e)
	{
		var handler = ListChanged;
		if (handler == null) {
			return;
		}

		// Here the sender is the ReportFilterBase itself, so GetControlIdx matches filter objects.
		int idx = GetControlIdx (sender);
		if (idx < 0) {
			return;
		}

		handler (this, new ListChangedEventArgs (ListChangedType.ItemChanged, idx));
	}

	int GetControlIdx (object control)
	{
		int idx = -1;
		for (int i = 0; i < reportFilters.Count; ++i) {
			if (reportFilters [i] == control) {
				idx = i;
				break;
			}
		}
		return idx;
	}

	void AddReportSortBy (ReportSortBy sortCombo)
	{
		if (reportSortBy != null) {
			// Reached only if a sort row is added twice without LoadFilters clearing reportSortBy
			// first.
			throw new Exception ("Only 1 ReportSortBy per widget allowed.");
		}
		uint gridRowStart = table.NRows;
		reportSortBy = sortCombo;
		var box = new VBox { WidthRequest = 4 };
		table.Attach (sortCombo.Label, 0, 1, gridRowStart, gridRowStart + 1,
			AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		table.Attach (box, 1, 2, gridRowStart, gridRowStart + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		table.Attach (sortCombo.EntryWidget, 2, 3, gridRowStart, gridRowStart + 1,
			AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
	}
}
