namespace Warehouse.Data;

public static partial class DataHelper
{
    /// <summary>
    /// The database is a standard one that the setup has not yet given the program's extra
    /// tables, so nothing kept in them is read.
    /// </summary>
    public static bool StandardDBNoExtraTables { get; set; }
}
