/*
 * Edits a filter on one date-time field. An entry holds the date text and three spin buttons hold
 * the hour, minute and second. The spin values reach the filter only when GetDataFilter passes
 * them to SetData together with the text. A frozen filter shows its fixed date string in a
 * disabled entry and gets no handlers. Otherwise, typing raises the filter-changed event, and the
 * " ... " button gets a chooser if the first filtered field allows one. Loading a data filter
 * refills the entry and, from its first value, the time spins.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Gtk;
using Warehouse.Data.DateTimeExtensions;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>
	/// Filter on one date-time field, with a date box and hours, minutes and seconds
	/// </summary>
	public class ReportFilterFindDateTime: ReportFilterBase<FilterFindDateTime>
	{
		private Entry txtFind;
		private SpinButton spbHours;
		private SpinButton spbMinutes;
		private SpinButton spbSecounds;
		private Button btnFind;

		public ReportFilterFindDateTime(bool alwaysOn, bool enabled, DataFilterLabel fLabel, params DbField[] fNames): this(new FilterFindDateTime(alwaysOn, enabled, fLabel, fNames)) { }
		public ReportFilterFindDateTime(FilterFindDateTime filter): base(filter)
		{
			this.InitializeWidgets();
			this.ColumnVisible = filter.ColumnVisible;
		}

		private void InitializeWidgets()
		{
			this.txtFind = new Entry();
			var entryBox = new HBox(false, 0);
			this.entry.PackStart(entryBox, true, true, 0);
			entryBox.PackStart(this.txtFind, false, true, 1);
			this.btnFind = new Button{ Label = " ... " };
			entryBox.PackStart(this.btnFind, false, true, 1);
			// The ranges 0–23 and 0–59 keep each time part within a clock value, so SetData always
			// receives hours, minutes and seconds in range.
			this.spbHours = new SpinButton(0, 23, 1){ WidthChars = 2, Numeric = true, Xalign = 1 };
			entryBox.PackStart(this.spbHours, false, true, 1);
			this.spbMinutes = new SpinButton(0, 59, 1){ WidthChars = 2, Numeric = true, Xalign = 1 };
			entryBox.PackStart(this.spbMinutes, false, true, 1);
			this.spbSecounds = new SpinButton(0, 59, 1){ WidthChars = 2, Numeric = true, Xalign = 1 };
			entryBox.PackStart(this.spbSecounds, false, true, 1);

			this.InitializeLabel();
			if(filter.IsFrozen)
			{
				this.txtFind.Text = this.filter.DateString;
				this.txtFind.Sensitive = false;
			}
			else
			{
				this.txtFind.Changed += this.txtFind_Changed;
				// Only the first filtered field decides this; when it cannot be chosen, the " ...
				// " button is left with no handler.
				if(!ChooseFieldHelper.CanChooseDataField(this.filter.FilteredFields[0])) return;
				ChooseFieldHelper.AttachHandlers(this.txtFind, this.btnFind, this.filter.FilteredFields[0]);
			}
		}

		private void txtFind_Changed(object sender, EventArgs e)
		{
			this.OnFilterChanged(EventArgs.Empty);
		}

		public override bool ValidateFilter(bool selectErrors, bool skipNulls)
		{
			// Only the date text is validated here, never the spins. The text is selected on a
			// field error to show where the problem is, but the returned result comes from the
			// whole-filter check.
			if(selectErrors && !this.filter.ValidateField(this.txtFind.Text, skipNulls))
				this.txtFind.SelectRegion(0, this.txtFind.Text.Length);

			return this.filter.ValidateFilter(this.txtFind.Text, skipNulls);
		}

		public override DataFilter GetDataFilter()
		{
			this.filter.SetData(this.txtFind.Text, this.spbHours.ValueAsInt, this.spbMinutes.ValueAsInt, this.spbSecounds.ValueAsInt);
			return this.filter.GetDataFilter();
		}

		public override void SetDataFilter(DataFilter dataFilter)
		{
			base.SetDataFilter(dataFilter);
			// A date part equal to DateTime.MinValue counts as no date and leaves the entry empty;
			// a frozen filter keeps the text set at construction.
			if(!this.filter.IsFrozen) this.txtFind.Text = this.filter.Date.Date == DateTime.MinValue ? "" : this.filter.DateString;
			// The spins change only when a first value exists; otherwise they keep their previous
			// time. A first value that is not a DateTime makes the cast throw.
			if(dataFilter.Values.Length > 0 && dataFilter.Values[0] != null)
			{
				var date = (DateTime)dataFilter.Values[0];
				this.spbHours.Value = date.Hour;
				this.spbMinutes.Value = date.Minute;
				this.spbSecounds.Value = date.Second;
			}

			this.OnFilterChanged(EventArgs.Empty);
		}

		public override void ClearFilter()
		{
			base.ClearFilter();
			this.txtFind.Text = this.filter.DateString;
		}
	}
}
