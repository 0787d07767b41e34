/*
 * A report filter panel that edits a date-time range through two date pickers packed into the base
 * class's entry box. When the filter is cleared or a data filter is built, the picker values are
 * pushed into the wrapped FilterDateTimeRange. After clearing or loading a filter, the pickers are
 * set back from it. A change in either picker raises the base filter-changed event.
 */
using System;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Widgets;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Business.Operations;
using Warehouse.Business.Inventory;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Forms;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Gtk;

internal sealed class DateRangeFilterPanel : ReportFilterBase<FilterDateTimeRange>
{
	private readonly PanelDateTime panelDateTimeFrom = new PanelDateTime();
	private readonly PanelDateTime panelDateTimeTo = new PanelDateTime();

	/// <summary>
	/// Initializes a new instance of the <see cref="DateRangeFilterPanel"/> class.
	/// </summary>
	/// <param name="blankAllowed">If <c>true</c> allow set to blank value</param>
	/// <param name="columnVisible">If <c>true</c> column is visible to user</param>
	/// <param name="label">Field label</param>
	/// <param name="fields">A list of columns for which filter will be used</param>
	public DateRangeFilterPanel(bool blankAllowed, bool columnVisible, DataFilterLabel label, params DbField[] fields)
		: base(new FilterDateTimeRange(blankAllowed, columnVisible, label, fields) { ClearToToday = true })
	{
		PackFilterControls();
		ColumnVisible = columnVisible;
	}

	private void PackFilterControls()
	{
		entry.PackStart(panelDateTimeFrom, false, true, 1);
		entry.PackStart(new Label() { Text = " - ", WidthRequest = 22 }, true, true, 1);
		entry.PackStart(panelDateTimeTo, false, true, 1);

		panelDateTimeFrom.Changed += new EventHandler(OnPanelDateTimeFromChanged);
		panelDateTimeTo.Changed += new EventHandler(OnPanelDateTimeToChanged);

		InitializeLabel();
	}

	public override bool ValidateFilter(bool showErrors, bool required)
	{
		// When required, both pickers must validate. Otherwise the check fails only when neither
		// picker validates, so one end of the range may stay blank.
		if (required)
		{
			if ((!panelDateTimeFrom.Validate(showErrors, true)) || (!panelDateTimeTo.Validate(showErrors, true))) return false;
		}
		else
		{
			if ((!panelDateTimeFrom.Validate(showErrors, false)) && (!panelDateTimeTo.Validate(showErrors, false))) return false;
		}

		return true;
	}

	public override void ClearFilter()
	{
		// The current picker values are written into the filter before the base reset. The pickers
		// then take whatever the filter holds after the reset.
		filter.SetData(panelDateTimeFrom.Value, panelDateTimeTo.Value, default(FilterDateRange.DateRanges));

		base.ClearFilter();
		panelDateTimeFrom.Value = filter.FromDateTime;
		panelDateTimeTo.Value = filter.ToDateTime;
	}

	public override DataFilter GetDataFilter()
	{
		filter.SetData(panelDateTimeFrom.Value, panelDateTimeTo.Value, default(FilterDateRange.DateRanges));

		// IsValid is recomputed with lenient validation and no error messages, so a range with
		// only one end set still counts as valid.
		var result = filter.GetDataFilter(new object[0]);
		result.IsValid = ValidateFilter(false, false);

		return result;
	}

	public override void SetDataFilter(DataFilter dataFilter)
	{
		base.SetDataFilter(dataFilter);
		// The base loads the filter first, so the pickers and column visibility are synced from
		// the loaded values.
		panelDateTimeFrom.Value = filter.FromDateTime;
		panelDateTimeTo.Value = filter.ToDateTime;
		ColumnVisible = filter.ColumnVisible;
	}

	/// <summary>
	/// Both pickers forward their change to the same base event, so listeners cannot tell which end
	/// moved.
	/// </summary>
	private void OnPanelDateTimeFromChanged(object sender, EventArgs e)
	{
		OnFilterChanged(e);
	}

	private void OnPanelDateTimeToChanged(object sender, EventArgs e)
	{
		OnFilterChanged(e);
	}
}
