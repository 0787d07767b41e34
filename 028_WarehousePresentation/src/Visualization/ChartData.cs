/*
 * Holds chart data as a list of category labels plus named numeric series, and turns it into a
 * DataTable. The table's first column holds the categories and each further column holds one
 * series, either as raw doubles or as formatted strings. Format shows counts as rounded whole
 * numbers and other values through the report provider's data-type formatting, falling back to two
 * decimals if that throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation.Visualization
{
	public class ChartSeries
	{
		public string Name { get; set; }
		public DataType Type { get; set; }
		public double[] Values { get; set; }
	}

	public class ChartData
	{
		public string CategoryName { get; set; }
		public string[] Categories { get; set; } = new string[0];
		public List<ChartSeries> Series { get; } = new List<ChartSeries> ();

		public bool IsEmpty {
			// A chart with categories but no series, or series but no categories, still counts as
			// empty.
			get { return Categories.Length == 0 || Series.Count == 0; }
		}

		public static string Format (double value, DataType type, ChartAggregation aggregation)
		{
			// Counts are rounded to whole numbers before printing, so 2.6 prints as "3".
			if (aggregation == ChartAggregation.Count)
				return ((long) Math.Round (value)).ToString (CultureInfo.CurrentCulture);
			try {
				return ReportProvider.DataTypeToString (value, type);
			} catch {
				return value.ToString ("N2", CultureInfo.CurrentCulture);
			}
		}

		public DataTable ToDataTable (bool stringValues, ChartAggregation aggregation)
		{
			var table = new DataTable ();
			table.Columns.Add (CategoryName ?? Translator.GetString ("Category"), typeof (string));
			foreach (var series in Series)
				table.Columns.Add (series.Name, stringValues ? typeof (string) : typeof (double));

			// Each series must hold at least Categories.Length values, or the indexing below
			// throws.
			for (int i = 0; i < Categories.Length; i++)
			{
				var row = table.NewRow ();
				row[0] = Categories[i];
				for (int j = 0; j < Series.Count; j++)
					row[j + 1] = stringValues ? Format (Series[j].Values[i], Series[j].Type, aggregation) : (object) Series[j].Values[i];
				table.Rows.Add (row);
			}
			return table;
		}
	}
}
