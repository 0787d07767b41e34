using System;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// One filter of a report: what it filters by (its label), the fields it looks at, how it
	/// compares them, and whether the fields show as columns of the report.
	/// </summary>
	public abstract class FilterBase
	{
		protected readonly bool constantVisibility;
		protected bool columnVisible;
		protected DataFilterLogic filterLogic;

		/// <param name="constantVisibility">The filter always shows and cannot be turned off.</param>
		/// <param name="columnVisible">The filtered fields show as columns of the report.</param>
		/// <param name="filter">What the filter filters by.</param>
		protected FilterBase (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
		{
			this.constantVisibility = constantVisibility;
			this.columnVisible = columnVisible;
			FilterLabel = filter;
			FilteredFields = fNames ?? new DbField [0];
		}

		public DataFilterLabel FilterLabel { get; }

		/// <summary>The name the report gives the filter in place of its label's, or null.</summary>
		public string Label { get; private set; }

		/// <summary>Names the filter with the report's own words (such as the booking profile's name for a location).</summary>
		public FilterBase RenameLabel (string label)
		{
			Label = label;
			return this;
		}
		public DbField [] FilteredFields { get; }
		public bool ConstantVisibility => constantVisibility;

		public bool ColumnVisible
		{
			get { return columnVisible; }
			set { columnVisible = value; }
		}

		public DataFilterLogic FilterLogic
		{
			get { return filterLogic; }
			set { filterLogic = value; }
		}

		/// <summary>A filter whose values the report fixes: it shows them but they are not changed.</summary>
		public bool IsFrozen { get; set; }

		/// <summary>
		/// Whether the text typed for the filter can be read: empty text filters nothing and is
		/// always right; a date or time field takes only a date or a time.
		/// </summary>
		public virtual bool ValidateField (string text, bool skipNulls)
		{
			if (string.IsNullOrWhiteSpace (text) || FilteredFields.Length == 0)
				return true;

			string field = FilteredFields [0].ToString ();
			if (field.EndsWith ("Date") || field.EndsWith ("Time"))
				return BusinessDomain.GetDateTimeValue (text) != DateTime.MinValue;

			return true;
		}

		/// <summary>The condition the filter adds to a report's query, with the given values.</summary>
		public virtual DataFilter GetDataFilter (params object [] objects)
		{
			return new DataFilter (filterLogic, FilteredFields) { Values = objects ?? new object [0], ShowColumns = columnVisible, IsValid = true };
		}

		/// <summary>Takes the logic and the column setting of a saved condition; the filters take its values.</summary>
		public virtual void SetDataFilter (DataFilter dataFilter)
		{
			filterLogic = dataFilter.Logic;
			columnVisible = dataFilter.ShowColumns;
		}

		/// <summary>A value as the filter shows it: dates in the interface's format.</summary>
		protected static string GetFieldText (object value)
		{
			if (value is DateTime dateTime)
				return dateTime.TimeOfDay == TimeSpan.Zero ? BusinessDomain.GetFormattedDate (dateTime) : BusinessDomain.GetFormattedDateTime (dateTime);

			return value == null ? string.Empty : Convert.ToString (value);
		}

		/// <summary>What the filter lets through, in words.</summary>
		public abstract string GetExplanation ();

		public virtual void Clear ()
		{
		}
	}
}
