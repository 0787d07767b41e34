namespace Warehouse.Data;

/// <summary>
/// Marks a field that a rolled-back transaction restores with its object; DbTransaction.SnapshotObject
/// keeps every field of the object, these among them.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SnapshotIncludeAttribute : Attribute
{
}
