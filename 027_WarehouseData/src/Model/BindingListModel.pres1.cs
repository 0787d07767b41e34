using System.Data;
using System.Reflection;

namespace Warehouse.Data.Model;

public partial class BindingListModel<T>
{
    /// <summary>
    /// The shown items as a table with a column for each public property of the items; with
    /// <paramref name="stringValues"/> each value as its text.
    /// </summary>
    public DataTable ToDataTable(bool stringValues)
    {
        PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        var table = new DataTable(typeof(T).Name);
        foreach (PropertyInfo property in properties)
            table.Columns.Add(property.Name, stringValues ? typeof(string) : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        foreach (T item in view)
            table.Rows.Add(properties.Select(p => p.GetValue(item)).Select(v => stringValues ? Convert.ToString(v) : v ?? DBNull.Value).ToArray());
        return table;
    }
}
