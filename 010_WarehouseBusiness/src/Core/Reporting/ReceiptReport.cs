using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// A short report of the receipts of a day, such as the touch screen prints or shows: its
	/// title, the date and user fields its filters look at, the columns it gives, and how it is run.
	/// </summary>
	public abstract class ReceiptReport
	{
		public abstract string Title { get; }

		/// <summary>Whether an operator may see the receipts of the other users.</summary>
		public virtual bool AllowOperatorsManage ()
		{
			return false;
		}

		public abstract DataFilterLabel DateLabel { get; }

		public abstract DataField DateField { get; }

		public abstract DataFilterLabel UserLabel { get; }

		public abstract DataField UserField { get; }

		/// <summary>The name the report is kept under.</summary>
		protected abstract string ReportType { get; }

		protected abstract DataField [] GetReportFields ();

		protected abstract DataQueryResult ExecuteReport ();

		/// <summary>Runs the report: the receipts it gives with its columns.</summary>
		public DataQueryResult Run ()
		{
			return ExecuteReport ();
		}

		/// <summary>
		/// The rows of the result as lines to print: the values of the fields the result holds, in
		/// the order given, the last one as the line's value and the others, joined by spaces, as
		/// its key; fields the result lacks are left out.
		/// </summary>
		public static KeyValuePair<string, string> [] GetReportLines (DataQueryResult result, params DataField [] fields)
		{
			int [] columns = fields.Select (field => Array.FindIndex (result.Columns, c => c.Field?.StrongField == field)).Where (i => i >= 0).ToArray ();
			if (columns.Length == 0)
				return new KeyValuePair<string, string> [0];

			string Text (object value) => value is double number ? number.ToString ("0.##") : Convert.ToString (value);
			return result.Result.Select (row => new KeyValuePair<string, string> (
				string.Join (" ", columns.Take (columns.Length - 1).Select (i => Text (row [i]))), Text (row [columns [columns.Length - 1]]))).ToArray ();
		}

		/// <summary>
		/// The query of the receipts of the day of <paramref name="date"/> and of the user
		/// <paramref name="userId"/>, on DateField and UserField; without them, of every day and user.
		/// </summary>
		protected DataQuery GetDataQuery (DateTime? date = null, long? userId = null)
		{
			var filters = new List<DataFilter> ();
			if (date != null)
				filters.Add (new DataFilter (DataFilterLogic.Between, DateField) { Values = new object [] { date.Value.Date, date.Value.Date.AddDays (1).AddTicks (-1) }, IsValid = true });
			if (userId != null)
				filters.Add (new DataFilter (DataFilterLogic.Equals, UserField) { Values = new object [] { userId.Value }, IsValid = true });
			return new DataQuery (filters.ToArray ());
		}
	}
}
