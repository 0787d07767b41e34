namespace Warehouse.Data;

/// <summary>The error of a database command that could not reach the database because its connection was lost.</summary>
public class DbConnectionLostException : Exception
{
}
