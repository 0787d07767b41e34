/*
 * Enumerations for contracts: amendment and approval states, billing mode and timing, documents,
 * events, what a contract generates, line kinds, period units, renewal, schedule entries, the
 * contract side, contract status and tariff decisions.
 */
namespace Warehouse.Business.Contracts
{
    public enum ContractAmendmentStatus
    {
        PendingApproval = 0,
        Applied = 1,
        Rejected = 2
    }

    public enum ContractBillingMode
    {
        None = 0,
        Periodic = 1,
        Milestones = 2
    }

    public enum ContractBillingTiming
    {
        PeriodStart = 0,
        PeriodEnd = 1
    }

    public enum ContractDocumentKind
    {
        NotSet = 0,
        SignedContract = 1,
        SignedAmendment = 2,
        Other = 3
    }

    /// <summary>
    /// Events are numbered from 1 through 19 with no gaps, and none is 0.
    /// </summary>
    public enum ContractEventKind
    {
        Created = 1,
        Edited = 2,
        ApprovalRequested = 3,
        Approved = 4,
        Rejected = 5,
        Activated = 6,
        Suspended = 7,
        Resumed = 8,
        Terminated = 9,
        Expired = 10,
        Renewed = 11,
        Amended = 12,
        ScheduleBuilt = 13,
        TariffConflict = 14,
        InstalmentGenerated = 15,
        InstalmentSkipped = 16,
        ScheduleExtended = 17,
        AmendmentProposed = 18,
        AmendmentRejected = 19
    }

    /// <summary>
    /// No member is 0, so a default value names neither a sales order nor a sale.
    /// </summary>
    public enum ContractGenerateAs
    {
        SalesOrder = 1,
        Sale = 2
    }

    public enum ContractLineKind
    {
        Tariff = 1,
        Recurring = 2,
        OneOff = 3
    }

    /// <summary>
    /// Units run from Day as 1 to Year as 4, in increasing length; 0 names none.
    /// </summary>
    public enum ContractPeriodUnit
    {
        Day = 1,
        Week = 2,
        Month = 3,
        Year = 4
    }

    public enum ContractRenewal
    {
        None = 0,
        Manual = 1,
        Automatic = 2
    }

    public enum ContractScheduleKind
    {
        Period = 1,
        Milestone = 2
    }

    public enum ContractScheduleStatus
    {
        Planned = 0,
        Generated = 1,
        Skipped = 2
    }

    /// <summary>
    /// No member is 0, so a default side is neither customer nor supplier.
    /// </summary>
    public enum ContractSide
    {
        Customer = 1,
        Supplier = 2
    }

    /// <summary>
    /// Draft is 0, so a default or new status reads as Draft.
    /// </summary>
    public enum ContractStatus
    {
        Draft = 0,
        PendingApproval = 1,
        Active = 2,
        Suspended = 3,
        Expired = 4,
        Terminated = 5
    }

    /// <summary>
    /// AlreadyAgreed is 0 and is therefore the default decision.
    /// </summary>
    public enum TariffDecision
    {
        AlreadyAgreed = 0,
        Applied = 1,
        Overridden = 2
    }
}
