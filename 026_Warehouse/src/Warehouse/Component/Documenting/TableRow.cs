using System.Xml.Linq;

namespace Warehouse.Component.Documenting
{
	/// <summary>A row of a table: its cells side by side.</summary>
	public class TableRow : HBox
	{
		public TableRow ()
		{
		}

		public TableRow (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
		}

		public override object Clone ()
		{
			return CloneInto (new TableRow ());
		}
	}
}
