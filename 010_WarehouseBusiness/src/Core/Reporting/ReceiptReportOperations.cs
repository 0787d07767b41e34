using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// A report of the operations that a receipt printer prints as lines of text: the report's
	/// filters narrow the operations, and each line is the first column of the result (such as a
	/// user's name) with the last one (an amount) summed over its rows.
	/// </summary>
	public abstract class ReceiptReportOperations
	{
		public List<DataFilter> Filters { get; } = new List<DataFilter> ();

		/// <summary>Whether an operator may see the operations of the other users.</summary>
		public virtual bool AllowOperatorsManage ()
		{
			return false;
		}

		protected abstract DataQueryResult ExecuteReport ();

		protected virtual void SaveLastQuery (DataQuery query)
		{
		}

		protected virtual void LoadLastQuery ()
		{
		}

		protected DataQuery GetDataQuery ()
		{
			return new DataQuery (Filters.ToArray ());
		}

		/// <summary>The lines of the report, in the order their keys first come; none when no operation is found.</summary>
		public KeyValuePair<string, string> [] GetReportLines ()
		{
			LoadLastQuery ();
			DataQueryResult result = ExecuteReport ();
			SaveLastQuery (result.Query);

			var sums = new Dictionary<string, double> ();
			var keys = new List<string> ();
			foreach (LazyTableDataRow row in result.Result) {
				string key = Convert.ToString (row [0]) ?? string.Empty;
				if (!sums.ContainsKey (key)) {
					sums [key] = 0;
					keys.Add (key);
				}
				sums [key] += Convert.ToDouble (row [row.Length - 1] ?? 0d);
			}
			return keys.Select (key => new KeyValuePair<string, string> (key, Currency.ToString (sums [key], PriceType.SaleTotal))).ToArray ();
		}
	}
}
