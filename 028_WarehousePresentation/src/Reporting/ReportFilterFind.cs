using System;
using Gtk;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>Filter on the text a field holds: one text box.</summary>
	public class ReportFilterFind : ReportFilterBase<FilterFind>
	{
		readonly Entry txtFind = new Entry { Name = "txtFind" };

		public ReportFilterFind (bool constantVisibility, bool columnVisible, DataFilterLabel fLabel, params DbField[] fNames)
			: this (new FilterFind (constantVisibility, columnVisible, fLabel, fNames))
		{
		}

		public ReportFilterFind (FilterFind filter)
			: base (filter)
		{
			entry.PackStart (txtFind, true, true, 1);
			txtFind.Changed += (sender, e) => OnFilterChanged (EventArgs.Empty);
			InitializeLabel ();
		}

		public override bool ValidateFilter (bool selectErrors, bool skipNulls)
		{
			if (filter.ValidateField (txtFind.Text, skipNulls))
				return true;
			if (selectErrors)
				txtFind.SelectRegion (0, txtFind.Text.Length);
			return false;
		}

		public override DataFilter GetDataFilter ()
		{
			filter.Text = txtFind.Text;
			return filter.GetDataFilter ();
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			base.SetDataFilter (dataFilter);
			txtFind.Text = filter.Text;
		}

		public override void ClearFilter ()
		{
			base.ClearFilter ();
			txtFind.Text = string.Empty;
		}
	}
}
