/*
 * Tells whether an operation type is one of the four kinds that leave a consumption mark.
 */
namespace Warehouse.Data;

public static class OperationNumbering
{
    public static bool LeavesConsumptionMark(OperationType operationType)
        => operationType is OperationType.PackingList or OperationType.PackingListLocked
            or OperationType.SalesOrder or OperationType.GivePacking;
}
