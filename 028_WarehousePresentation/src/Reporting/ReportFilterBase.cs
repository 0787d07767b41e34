using System;
using System.Text.RegularExpressions;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>
	/// The widgets of one report filter: a label and the entry widget a form puts beside it. The
	/// filter's values go into a query as the DataFilter that GetDataFilter gives.
	/// </summary>
	public abstract class ReportFilterBase
	{
		public event EventHandler FilterChanged;

		/// <summary>Raised when the filter's column is shown or hidden (<see cref="ColumnVisible"/>).</summary>
		public event EventHandler ColumnVisibilityToggled;

		/// <summary>The widgets of a report's filter, for the filters that have them; null for the others.</summary>
		public static ReportFilterBase CreateFromFilterBase (FilterBase filter)
		{
			return filter is FilterDateRange range ? new ReportFilterDateRange (range) :
				filter is FilterFind find ? (ReportFilterBase) new ReportFilterFind (find) : null;
		}

		protected void OnColumnVisibilityToggled ()
		{
			ColumnVisibilityToggled?.Invoke (this, EventArgs.Empty);
		}

		public abstract Widget Label { get; }
		/// <summary>The label under the name the list pages' filter panels read it.</summary>
		public Widget LabelWidget => Label;
		/// <summary>The fields the filter filters on, the first of them the one a saved filter is matched by.</summary>
		public abstract DbField [] FilteredFields { get; }
		public abstract Widget EntryWidget { get; }
		public abstract bool ColumnVisible { get; set; }

		public abstract DataFilter GetDataFilter ();
		public abstract void SetDataFilter (DataFilter dataFilter);
		public abstract void ClearFilter ();
		/// <summary>The filter's values in words, for a report's summary of its filters.</summary>
		public abstract string GetExplanation ();
		/// <summary>The filter's label without its colon.</summary>
		public abstract string GetFilterLabel ();

		/// <summary>Whether the typed values can be read; <paramref name="selectErrors"/> selects the text that cannot.</summary>
		public abstract bool ValidateFilter (bool selectErrors, bool skipNulls);

		protected void OnFilterChanged (EventArgs e)
		{
			FilterChanged?.Invoke (this, e);
		}
	}

	/// <summary>
	/// A report filter over a business filter: a derived filter packs its widgets into
	/// <see cref="entry"/> and calls InitializeLabel.
	/// </summary>
	public abstract class ReportFilterBase<TFilter> : ReportFilterBase where TFilter : FilterBase
	{
		protected readonly TFilter filter;
		protected readonly HBox entry = new HBox (false, 0);
		readonly Label label = new Label { Xalign = 0 };

		protected ReportFilterBase (TFilter filter)
		{
			this.filter = filter;
		}

		public override Widget Label => label;
		public override Widget EntryWidget => entry;
		public override DbField [] FilteredFields => filter.FilteredFields;

		/// <summary>The label's text, in place of the filter's own name.</summary>
		public string LabelText
		{
			get { return label.Text; }
			set { label.Text = value + ":"; }
		}

		public override bool ColumnVisible
		{
			get { return filter.ColumnVisible; }
			set
			{
				if (filter.ColumnVisible == value)
					return;
				filter.ColumnVisible = value;
				OnColumnVisibilityToggled ();
			}
		}

		/// <summary>Shows the filter's label: its DataFilterLabel in words, "DocumentDate" as "Document date:".</summary>
		protected void InitializeLabel ()
		{
			string words = Regex.Replace (filter.FilterLabel.ToString (), "(?<=[a-z0-9])([A-Z])", m => " " + m.Value.ToLowerInvariant ());
			label.Text = Translator.GetString (words) + ":";
			label.Show ();
			entry.ShowAll ();
		}

		/// <summary>Whether the filter can read the text of each box; with <paramref name="selectErrors"/> the text it cannot read is selected.</summary>
		protected bool ValidateEntries (bool selectErrors, bool skipNulls, params Entry[] entries)
		{
			bool valid = true;
			foreach (Entry txtValue in entries) {
				if (filter.ValidateField (txtValue.Text, skipNulls))
					continue;
				if (selectErrors)
					txtValue.SelectRegion (0, txtValue.Text.Length);
				valid = false;
			}
			return valid;
		}

		public override DataFilter GetDataFilter ()
		{
			return filter.GetDataFilter ();
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			filter.SetDataFilter (dataFilter);
		}

		public override void ClearFilter ()
		{
			filter.Clear ();
		}

		public override string GetExplanation () => filter.GetExplanation ();

		public override string GetFilterLabel () => label.Text.TrimEnd (':');
	}
}
