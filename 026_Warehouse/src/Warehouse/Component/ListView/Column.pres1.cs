namespace Warehouse.Component.ListView
{
    public partial class Column
    {
        /// <summary>A column whose cells show the text of the rows' <paramref name="propertyName"/>.</summary>
        public Column (string headerText, string propertyName, double width, string name = null)
            : this (headerText, new CellText (propertyName), width, name)
        {
        }
    }
}
