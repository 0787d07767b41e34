namespace Warehouse.Component.Documenting
{
	/// <summary>A column of a table: the field of the rows that its cells show, under its header's text.</summary>
	public class TableColumn : FormObject
	{
		public string HeaderText { get; set; }

		public string SourceField { get; set; }

		public override object Clone ()
		{
			return new TableColumn { HeaderText = HeaderText, SourceField = SourceField, Style = Style.Clone () };
		}
	}
}
