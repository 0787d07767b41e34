namespace Warehouse.Data;

/// <summary>
/// Numbers of operations that may exist only as payments, such as tips and advances.
/// </summary>
public abstract partial class DataProvider
{
    /// <summary>
    /// The next free number for an operation: past every operation's, and past every payment's of
    /// the type, as some operations are only their payments.
    /// </summary>
    public long CreateNewOperationId(OperationType type, long locationId, OperationState state)
    {
        long operations = ExecuteScalar<long>("SELECT COALESCE(MAX(Acct), 0) FROM operations");
        long payments = ExecuteScalar<long>("SELECT COALESCE(MAX(Acct), 0) FROM payments WHERE OperType = @type", new DbParam("type", type));
        return Math.Max(operations, payments) + 1;
    }
}
