/*
 * Holds a fixed table name and local id field pair, plus a TableField that stays null until a
 * caller assigns it.
 */
namespace Warehouse.Sync.Common
{
	public class ForeignIdDescriptor
	{
		private readonly string table;
		private readonly string localIdField;

		private string tableField;

		public ForeignIdDescriptor(string table, string localIdField)
		{
			this.table = table;
			this.localIdField = localIdField;
		}

		public string Table => table;
		public string LocalIdField => localIdField;
		public string TableField { get => tableField; set => tableField = value; }
	}
}
