namespace Warehouse.Component.ListView
{
	/// <summary>
	/// A header cell of a ListView: its alignment and the columns its text spans (ColumnSpan), and
	/// which of the column's texts it stands for.
	/// </summary>
	public class CellTextHeader : CellText
	{
		public enum TextSource
		{
			ColumnFooterText1,
			Header1
		}

		public CellTextHeader ()
			: base (string.Empty)
		{
		}

		public TextSource CellTextSource { get; set; }
	}
}
