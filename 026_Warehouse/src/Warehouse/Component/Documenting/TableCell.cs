using System.Xml.Linq;
using Warehouse.Data.DataBinding;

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

		/// <summary>The objects the cell shows, made from its column's template.</summary>
		public BindList<FormObject> Template => Children;

		public override object Clone ()
		{
			return CloneInto (new TableCell ());
		}
	}
}
