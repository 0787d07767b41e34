namespace Warehouse.Data;

/// <summary>
/// A data field as queries and filters name it; StrongField is the field itself, and a
/// DataField converts to it.
/// </summary>
public class DbField : IEquatable<DbField>
{
    public DataField StrongField { get; }

    public DataField Field => StrongField;

    public DbField(DataField field)
    {
        StrongField = field;
    }

    public static implicit operator DbField(DataField field) => new DbField(field);

    public bool Equals(DbField other) => other is not null && other.StrongField == StrongField;
    public override bool Equals(object obj) => Equals(obj as DbField);
    public override int GetHashCode() => StrongField.GetHashCode();
    public static bool operator ==(DbField left, DbField right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(DbField left, DbField right) => !(left == right);
    public override string ToString() => StrongField.ToString();
}
