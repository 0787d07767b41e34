using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>
	/// Filter on a date from one day to another: two date boxes, each with a "..." button that
	/// picks the day from a calendar. An empty box leaves that end open.
	/// </summary>
	public class ReportFilterDateRange : ReportFilterBase<FilterDateRange>
	{
		readonly Entry txtFrom = new Entry { Name = "txtFrom", WidthChars = 12 };
		readonly Entry txtTo = new Entry { Name = "txtTo", WidthChars = 12 };

		public ReportFilterDateRange (bool constantVisibility, bool columnVisible, DataFilterLabel fLabel, params DbField[] fNames)
			: this (new FilterDateRange (constantVisibility, columnVisible, fLabel, fNames))
		{
		}

		public ReportFilterDateRange (FilterDateRange filter)
			: base (filter)
		{
			AddDateBox (txtFrom, "btnFrom");
			entry.PackStart (new Label (" - "), false, false, 0);
			AddDateBox (txtTo, "btnTo");
			InitializeLabel ();
		}

		void AddDateBox (Entry txtDate, string buttonName)
		{
			var btnDate = new Button { Label = " ... ", Name = buttonName };
			entry.PackStart (txtDate, true, true, 1);
			entry.PackStart (btnDate, false, true, 1);
			txtDate.Changed += (sender, e) => OnFilterChanged (EventArgs.Empty);
			if (filter.FilteredFields.Length > 0 && ChooseFieldHelper.CanChooseDataField (filter.FilteredFields[0]))
				ChooseFieldHelper.AttachHandlers (txtDate, btnDate, filter.FilteredFields[0]);
		}

		protected virtual DateTime? GetDate (string text)
		{
			DateTime date = BusinessDomain.GetDateValue (text);
			return date == DateTime.MinValue ? (DateTime?) null : date;
		}

		protected virtual string GetText (DateTime? date)
		{
			return date == null ? string.Empty : BusinessDomain.GetFormattedDate (date.Value);
		}

		public override bool ValidateFilter (bool selectErrors, bool skipNulls)
		{
			return ValidateEntries (selectErrors, skipNulls, txtFrom, txtTo);
		}

		public override DataFilter GetDataFilter ()
		{
			filter.DateFrom = GetDate (txtFrom.Text);
			filter.DateTo = GetDate (txtTo.Text);
			return filter.GetDataFilter ();
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			base.SetDataFilter (dataFilter);
			txtFrom.Text = GetText (filter.DateFrom);
			txtTo.Text = GetText (filter.DateTo);
		}

		/// <summary>Shows the days from <paramref name="from"/> to <paramref name="to"/>; with both empty, the days <paramref name="range"/> names.</summary>
		public void SetFilter (DateTime? from, DateTime? to, FilterDateRange.DateRanges range)
		{
			DataFilter dataFilter = filter.GetDataFilter ();
			dataFilter.Values = new object [] { from, to, range };
			SetDataFilter (dataFilter);
		}

		public override void ClearFilter ()
		{
			base.ClearFilter ();
			txtFrom.Text = txtTo.Text = string.Empty;
		}
	}
}
