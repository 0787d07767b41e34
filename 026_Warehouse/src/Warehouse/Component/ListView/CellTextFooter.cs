namespace Warehouse.Component.ListView
{
    /// <summary>
    /// The footer cell of a column: shows the column's FooterText.
    /// </summary>
    public class CellTextFooter : CellText
    {
        public CellTextFooter ()
            : base (string.Empty)
        {
        }
    }
}
