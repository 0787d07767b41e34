namespace Warehouse.Data;

/// <summary>
/// Binds an entity property to a data field (or to a column by name); the providers read and
/// write the property through it.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public class DbColumnAttribute : Attribute
{
    public DataField DbField { get; }
    /// <summary>The column's name where it is given as text.</summary>
    public string FieldName { get; }
    /// <summary>Largest length a text value may have; 0 when unbounded.</summary>
    public int MaxLength { get; }
    public bool ReadOnly { get; }

    public DbColumnAttribute(DataField field)
    {
        DbField = field;
    }

    public DbColumnAttribute(DataField field, int maxLength) : this(field)
    {
        MaxLength = maxLength;
    }

    public DbColumnAttribute(DataField field, bool readOnly) : this(field)
    {
        ReadOnly = readOnly;
    }

    public DbColumnAttribute(string fieldName)
    {
        FieldName = fieldName;
    }
}
