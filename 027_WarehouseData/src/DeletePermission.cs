namespace Warehouse.Data;

/// <summary>
/// The answer to a request to delete a record.
/// </summary>
public enum DeletePermission
{
    Allowed,
    /// <summary>Other records use it, so it stays.</summary>
    Restricted,
    Denied,
    NoPermission,
    Referenced,
    LastRecord,
    AllowWithNotify,
    Inconvenient,
    // Other names of the answers above, with the same value.
    Permitted = Allowed,
    InUse = Restricted,
    HasRelations = Restricted,
    AssignedToOperations = Restricted,
    UsedInCashbook = Restricted,
    Forbidden = Denied,
    DeletionProhibited = Denied,
    Rejected = Denied,
    No = Denied,
}
