using System.Collections;
using System.Data;
using System.Globalization;
using Warehouse.Data;

namespace Warehouse.Business.Exchange
{
	/// <summary>
	/// The data handed to an exporter: a titled table (its last row a footer when HasFooter),
	/// the type of each column, the fields the columns show, and the entities the rows were made of.
	/// </summary>
	public class DataExchangeSet
	{
		public string Title { get; }
		public DataTable Contents { get; }
		public bool HasFooter { get; }
		public DataType [] ColumnTypes { get; }
		public IList Model { get; }
		public DbField [] ColumnFields { get; }

		/// <summary>Where a report gives its own headers and rows as text for the export (a tourist board's format), how it gives them.</summary>
		public Func<DataExchangeSet, IEnumerable<string>> GetStringHeaderValuesHandler { get; set; }
		public Func<DataExchangeSet, DataRow, IEnumerable<string>> GetStringRowValuesHandler { get; set; }

		public DataExchangeSet (string title, DataTable contents, bool hasFooter, DataType [] columnTypes = null, IList model = null, DbField [] columnFields = null)
		{
			Title = title;
			Contents = contents ?? CreateTable (model);
			HasFooter = hasFooter;
			ColumnTypes = columnTypes;
			Model = model;
			ColumnFields = columnFields;
		}

		/// <summary>
		/// The table of a list of models: a column per property marked with [ExchangeProperty],
		/// named by it, and a row per model.
		/// </summary>
		static DataTable CreateTable (IList model)
		{
			var table = new DataTable ();
			Type type = model?.GetType ().GetInterfaces ().FirstOrDefault (i => i.IsGenericType && i.GetGenericTypeDefinition () == typeof (IList<>))?.GetGenericArguments () [0];
			if (type == null)
				return table;
			var properties = ExchangePropertyAttribute.GetProperties (type);
			foreach (var property in properties)
				table.Columns.Add (property.Value.Name, Nullable.GetUnderlyingType (property.Key.PropertyType) ?? property.Key.PropertyType);
			foreach (object item in model)
				table.Rows.Add (properties.Select (p => p.Key.GetValue (item) ?? DBNull.Value).ToArray ());
			return table;
		}

		public IEnumerable<string> GetStringHeaderValues ()
		{
			return Contents.Columns.Cast<DataColumn> ().Select (column => column.Caption);
		}

		/// <summary>The row's values as text: dates without their time, an empty date as nothing.</summary>
		public IEnumerable<string> GetStringRowValues (DataRow row)
		{
			for (int i = 0; i < Contents.Columns.Count; i++) {
				object value = row [i];
				if (value is DateTime date && ColumnTypes != null && i < ColumnTypes.Length && ColumnTypes [i] == DataType.Date)
					yield return date == DateTime.MinValue ? string.Empty : date.ToString ("d", CultureInfo.CurrentCulture);
				else
					yield return Convert.ToString (value == DBNull.Value ? null : value, CultureInfo.CurrentCulture);
			}
		}
	}
}
