using System.Xml.Linq;

namespace Warehouse.Component.Documenting
{
	/// <summary>A cell of a table's row: what it shows of its column, one object under another.</summary>
	public class TableCell : VBox
	{
		public TableCell ()
		{
		}

		public TableCell (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
		}

		public override object Clone ()
		{
			return CloneInto (new TableCell ());
		}
	}
}
