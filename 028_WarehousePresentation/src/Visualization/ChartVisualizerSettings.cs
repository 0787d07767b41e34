using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation.Visualization
{
	public class ChartVisualizerSettings : VisualizerSettingsBase
	{
		ChartType chartType;
		DbField categoryField;
		/// <summary>
		/// Never null; the setter substitutes an empty array.
		/// </summary>
		DbField[] seriesFields = new DbField[0];
		ChartAggregation aggregation;
		DateUnits dateGrouping;
		bool showLegend = true;
		bool showValues;
		bool sortByValue;
		int maxCategories = 20;

		public ChartType ChartType {
			get { return chartType; }
			set {
				if (chartType != value) {
					chartType = value;
					isDirty = true;
				}
			}
		}

		public DbField CategoryField {
			get { return categoryField; }
			set {
				if (!Equals(categoryField, value)) {
					categoryField = value;
					isDirty = true;
				}
			}
		}

		public DbField[] SeriesFields {
			get { return seriesFields; }
			set {
				// Reference comparison, so assigning a new array with the same fields still marks
				// the settings dirty.
				if (seriesFields != value) {
					seriesFields = value ?? new DbField[0];
					isDirty = true;
				}
			}
		}

		public ChartAggregation Aggregation {
			get { return aggregation; }
			set {
				if (aggregation != value) {
					aggregation = value;
					isDirty = true;
				}
			}
		}

		public DateUnits DateGrouping {
			get { return dateGrouping; }
			set {
				if (dateGrouping != value) {
					dateGrouping = value;
					isDirty = true;
				}
			}
		}

		public bool ShowLegend {
			get { return showLegend; }
			set {
				if (showLegend != value) {
					showLegend = value;
					isDirty = true;
				}
			}
		}

		public bool ShowValues {
			get { return showValues; }
			set {
				if (showValues != value) {
					showValues = value;
					isDirty = true;
				}
			}
		}

		public bool SortByValue {
			get { return sortByValue; }
			set {
				if (sortByValue != value) {
					sortByValue = value;
					isDirty = true;
				}
			}
		}

		/// <summary>Maximum number of categories (data points).</summary>
		public int MaxCategories {
			get { return maxCategories; }
			set {
				if (maxCategories != value) {
					maxCategories = value;
					isDirty = true;
				}
			}
		}

		/// <summary>
		/// MemberwiseClone shares references, so the field objects are rebuilt to keep the clone's
		/// selections independent.
		/// </summary>
		public override object Clone()
		{
			ChartVisualizerSettings settings = (ChartVisualizerSettings)MemberwiseClone();
			// Only Field is copied into each new DbField.
			settings.categoryField = categoryField == null ? null : new DbField(categoryField.Field);
			settings.seriesFields = seriesFields.Select(f => new DbField(f.Field)).ToArray();
			return settings;
		}

		/// <summary>Whether a data field carries numeric values (usable as a chart series).</summary>
		public static bool IsNumeric(DataType type)
		{
			// Review counts as numeric, as listed here.
			return type == DataType.Money || type == DataType.Int || type == DataType.Float || type == DataType.Duration || type == DataType.Review;
		}

		/// <summary>Whether a data field carries date/time values.</summary>
		public static bool IsDate(DataType type)
		{
			return type == DataType.Date || type == DataType.DateTime;
		}

		/// <summary>Indices of the visible columns of a result.</summary>
		public static IEnumerable<int> VisibleColumns(DataQueryResult result)
		{
			for (int i = 0; i < result.Columns.Length; i++)
				if (DataQueryVisualizer.CheckColumnVisible(result, i))
					yield return i;
		}

		/// <summary>Index of a field within the result columns, or -1.</summary>
		public static int IndexOf(DataQueryResult result, DbField field)
		{
			if (field == null)
				return -1;
			for (int i = 0; i < result.Columns.Length; i++)
				if (result.Columns[i].Field == field)
					return i;
			return -1;
		}

		/// <summary>
		/// Fills in sensible axes from the latest result: a category (prefer a Cycle column, then the
		/// first date or non-numeric visible column) and a numeric column as the series, unless
		/// these have already been chosen.
		/// </summary>
		public void ApplyDefaults(DataQueryResult result)
		{
			var visible = VisibleColumns(result).ToList();
			DataType Type(int i) => ReportProvider.GetDataFieldType(result.Columns[i].Field);
			// Reselected only when the current category is missing from this result.
			if (IndexOf(result, categoryField) < 0) {
				// The final Concat(visible) guarantees a candidate whenever any column is visible.
				var candidates = visible.Where(i => Type(i) == DataType.Cycle)
					.Concat(visible.Where(i => IsDate(Type(i)))).Concat(visible.Where(i => !IsNumeric(Type(i)))).Concat(visible);
				var first = candidates.FirstOrDefault();
				// FirstOrDefault yields 0 when nothing is visible; the Contains check then gives
				// null instead of column 0.
				categoryField = visible.Contains(first) ? result.Columns[first].Field : null;
			}
			// Series are kept if even one of them still exists in the result.
			if (!seriesFields.Any(f => IndexOf(result, f) >= 0)) {
				var numeric = visible.Where(i => IsNumeric(Type(i))).ToList();
				// Prefer the last of the likely result columns, else the first numeric one.
				var preferred = numeric.Where(i => Type(i) == DataType.Duration || Type(i) == DataType.Float).ToList();
				// Prefers the last Duration or Float column, otherwise the first numeric one; with
				// no numeric columns the series list becomes empty.
				int series = preferred.Count > 0 ? preferred[preferred.Count - 1] : (numeric.Count > 0 ? numeric[0] : -1);
				seriesFields = series >= 0 ? new[] { result.Columns[series].Field } : new DbField[0];
			}
		}
	}
}
