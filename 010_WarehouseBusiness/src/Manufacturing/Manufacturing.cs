/*
 * Enumerations for manufacturing: inspection dispositions and states, planning actions, and work
 * order and operation states.
 */
namespace Warehouse.Business.Manufacturing
{
    public enum Disposition
    {
        Open = 0,
        AcceptAsIs = 1,
        Rework = 2,
        Return = 3,
        Scrap = 4
    }

    public enum InspectionStatus
    {
        Pending = 0,
        Accepted = 1,
        Rejected = 2
    }

    /// <summary>
    /// None is 0, so a default action is None.
    /// </summary>
    public enum MrpAction
    {
        None = 0,
        Make = 1,
        Buy = 2
    }

    public enum WorkOrderOperationStatus
    {
        Pending = 0,
        InProgress = 1,
        Done = 2
    }

    /// <summary>
    /// Draft is 0, so a default work order reads as Draft.
    /// </summary>
    public enum WorkOrderStatus
    {
        Draft = 0,
        Released = 1,
        InProgress = 2,
        Completed = 3,
        Cancelled = 4
    }
}
