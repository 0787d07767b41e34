namespace Warehouse.Data;

/// <summary>
/// A field's value on its way between an entity and the database; a handler may replace Value.
/// </summary>
public class DbFieldEventArgs : EventArgs
{
    public DbField Field { get; }
    public object Value { get; set; }
    /// <summary>The column's largest length, where it has one.</summary>
    public int? MaxLength { get; }

    public DbFieldEventArgs(DbField field, object value, int? maxLength = null)
    {
        Field = field;
        Value = value;
        MaxLength = maxLength;
    }
}
