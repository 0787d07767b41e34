namespace Warehouse.Data;

/// <summary>
/// Lifecycle of a <c>cash_shifts</c> row. Stored as the enum name
/// so sqlite dumps are human-readable.
/// </summary>
public enum ShiftStatus
{
    /// <summary>
    /// Stored by name, so renaming a member breaks rows already saved.
    /// </summary>
    Open = 0,
    Closed = 1,
}
