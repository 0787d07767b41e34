namespace Warehouse.Data
{
	/// <summary>A command the provider has run: its SQL and whether it only read.</summary>
	public class DataCommandEventArgs : EventArgs
	{
		public DataCommandEventArgs (string sql, bool isReadOnly)
		{
			Sql = sql;
			IsReadOnly = isReadOnly;
		}

		public string Sql { get; }

		public bool IsReadOnly { get; }
	}
}
