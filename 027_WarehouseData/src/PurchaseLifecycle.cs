namespace Warehouse.Data;

/// <summary>
/// NotSet is zero, so a default or unassigned mode reads as NotSet rather than a real route.
/// </summary>
public enum PurchaseTransitMode
{
    NotSet = 0,
    Sea = 1,
    Air = 2,
    Road = 3,
    Courier = 4,
}

/// <summary>
/// Denormalized string column on <c>purchase_headers</c> (schema plan v1.67):
/// NULL = normal purchase; otherwise one of the non-"None" values below.
/// Stored as the enum NAME ("Shipped", "AtCustoms", "PartlyArrived", "Closed")
/// so the column's literal values stay self-describing.
/// </summary>
public enum PurchaseTransitState
{
    /// <summary>
    /// None is never written to the column; a normal purchase stores NULL instead.
    /// </summary>
    None = 0,
    Shipped = 1,
    AtCustoms = 2,
    PartlyArrived = 3,
    Closed = 4,
}
