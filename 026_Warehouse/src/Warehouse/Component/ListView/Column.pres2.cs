namespace Warehouse.Component.ListView
{
    public partial class Column
    {
        /// <summary>
        /// A column that shows the property <paramref name="propertyName"/> of its rows as text.
        /// </summary>
        public Column (string headerText, string propertyName, double width, string name = null)
            : this (headerText, new CellText (propertyName), width, name)
        {
        }
    }
}
