using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>Filter on a value chosen from a list of values with their names: one combo box.</summary>
	public class ReportFilterChoose<T> : ReportFilterBase<FilterChoose<T>>
	{
		readonly ComboBox cboChoice = ComboBox.NewText ();

		public ReportFilterChoose (bool constantVisibility, bool columnVisible, KeyValuePair<T, string> [] choices, DataFilterLabel fLabel, params DbField [] fNames)
			: base (new FilterChoose<T> (constantVisibility, columnVisible, choices, fLabel, fNames))
		{
			foreach (KeyValuePair<T, string> choice in filter.Choices)
				cboChoice.AppendText (choice.Value);
			cboChoice.Active = filter.Choices.Length > 0 ? 0 : -1;
			cboChoice.Changed += (sender, e) => OnFilterChanged (EventArgs.Empty);
			entry.PackStart (cboChoice, true, true, 1);
			InitializeLabel ();
		}

		/// <summary>The value that chooses nothing and lets every row through.</summary>
		public T InvalidValue
		{
			get { return filter.InvalidValue; }
			set { filter.InvalidValue = value; }
		}

		public override bool ValidateFilter (bool selectErrors, bool skipNulls)
		{
			return true;
		}

		public override DataFilter GetDataFilter ()
		{
			filter.Value = cboChoice.Active >= 0 ? filter.Choices [cboChoice.Active].Key : InvalidValue;
			return filter.GetDataFilter ();
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			base.SetDataFilter (dataFilter);
			ShowValue ();
		}

		public override void ClearFilter ()
		{
			base.ClearFilter ();
			ShowValue ();
		}

		void ShowValue ()
		{
			cboChoice.Active = Array.FindIndex (filter.Choices, c => EqualityComparer<T>.Default.Equals (c.Key, filter.Value));
		}
	}
}
