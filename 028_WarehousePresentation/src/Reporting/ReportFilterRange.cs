using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>
	/// Filter on a field from one value to another: two boxes, either of which may be left empty
	/// to leave that end open. A date or time field takes dates, picked from a calendar with "...".
	/// </summary>
	public class ReportFilterRange : ReportFilterBase<FilterRange>
	{
		readonly Entry txtFrom = new Entry { Name = "txtFrom", WidthChars = 12 };
		readonly Entry txtTo = new Entry { Name = "txtTo", WidthChars = 12 };

		public ReportFilterRange (bool constantVisibility, bool columnVisible, DataFilterLabel fLabel, params DbField[] fNames)
			: base (new FilterRange (constantVisibility, columnVisible, fLabel, fNames))
		{
			AddBox (txtFrom, "btnFrom");
			entry.PackStart (new Label (" - "), false, false, 0);
			AddBox (txtTo, "btnTo");
			InitializeLabel ();
		}

		bool IsDateField => filter.FilteredFields.Length > 0 && (filter.FilteredFields[0].ToString ().EndsWith ("Date") || filter.FilteredFields[0].ToString ().EndsWith ("Time"));

		void AddBox (Entry txtValue, string buttonName)
		{
			entry.PackStart (txtValue, true, true, 1);
			txtValue.Changed += (sender, e) => OnFilterChanged (EventArgs.Empty);
			if (filter.FilteredFields.Length == 0 || !ChooseFieldHelper.CanChooseDataField (filter.FilteredFields[0]))
				return;
			var btnChoose = new Button { Label = " ... ", Name = buttonName };
			entry.PackStart (btnChoose, false, true, 1);
			ChooseFieldHelper.AttachHandlers (txtValue, btnChoose, filter.FilteredFields[0]);
		}

		object GetValue (string text)
		{
			if (string.IsNullOrWhiteSpace (text))
				return null;
			if (!IsDateField)
				return text.Trim ();
			DateTime date = BusinessDomain.GetDateTimeValue (text);
			return date == DateTime.MinValue ? (object) null : date;
		}

		public override bool ValidateFilter (bool selectErrors, bool skipNulls)
		{
			return ValidateEntries (selectErrors, skipNulls, txtFrom, txtTo);
		}

		public override DataFilter GetDataFilter ()
		{
			filter.From = GetValue (txtFrom.Text);
			filter.To = GetValue (txtTo.Text);
			return filter.GetDataFilter ();
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			base.SetDataFilter (dataFilter);
			txtFrom.Text = filter.From is DateTime from ? BusinessDomain.GetFormattedDate (from) : Convert.ToString (filter.From);
			txtTo.Text = filter.To is DateTime to ? BusinessDomain.GetFormattedDate (to) : Convert.ToString (filter.To);
		}

		public override void ClearFilter ()
		{
			base.ClearFilter ();
			txtFrom.Text = txtTo.Text = string.Empty;
		}
	}
}
