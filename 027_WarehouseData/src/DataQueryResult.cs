using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// One column of a query's result: the field it shows, its name and whether its values are
/// translated.
/// </summary>
public class ColumnInfo
{
    public DbField Field { get; set; }
    public string Name { get; set; }
    public bool IsTranslated { get; set; }
    /// <summary>Whether the column is hidden from the shown result.</summary>
    public bool IsHidden { get; set; }
    /// <summary>The column's header as a designed report names it, on the screen and in an export; null keeps the default.</summary>
    public string CustomHeaderCaption { get; set; }
    public string CustomExportHeaderCaption { get; set; }
}

/// <summary>
/// The rows a query returned and the columns they hold.
/// </summary>
public class DataQueryResult
{
    public DataQuery Query { get; }
    public ColumnInfo[] Columns { get; set; } = new ColumnInfo[0];
    public ITableListModel Result { get; set; }

    public DataQueryResult(DataQuery query)
    {
        Query = query;
    }

    /// <summary>Gives the column named <paramref name="name"/> a new name.</summary>
    public void RenameColumn(string name, string newName)
    {
        foreach (var column in Columns.Where(c => c.Name == name))
            column.Name = newName;
    }
}
