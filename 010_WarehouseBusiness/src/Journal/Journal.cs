/*
 * Enumerations for the journal: account states, financial flows, incident priority, settlements,
 * tag targets, tasks, transaction signs and wallet transfers.
 */
namespace Warehouse.Business.Journal
{
    public enum JournalAccountStatus
    {
        Waiting = 0,
        PaidAndDebtIsApproved = 1,
        IsPaid = 2
    }

    /// <summary>
    /// Flows 1 to 4 start from the client, 5 to 8 from the user and 9 to 12 from the business. Each
    /// source goes to the two other parties and to the two adjustments.
    /// </summary>
    public enum JournalFinancialFlow
    {
        NotSet = 0,
        ClientToUser = 1,
        ClientToBusiness = 2,
        ClientToAdjustLess = 3,
        ClientToAdjustMore = 4,
        UserToClient = 5,
        UserToBusiness = 6,
        UserToAdjustLess = 7,
        UserToAdjustMore = 8,
        BusinessToClient = 9,
        BusinessToUser = 10,
        BusinessToAdjustLess = 11,
        BusinessToAdjustMore = 12
    }

    /// <summary>
    /// Priorities rise with their number, from Low at 0 to Critical at 3.
    /// </summary>
    public enum JournalIncidentPriority
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Critical = 3
    }

    public enum JournalSettlementKind
    {
        Client = 0,
        User = 1
    }

    public enum JournalSettlementStatus
    {
        Running = 0,
        Completed = 1,
        Failed = 2
    }

    public enum JournalTagTarget
    {
        NotSet = 0,
        Partner = 1,
        Task = 2,
        Incident = 3
    }

    public enum JournalTaskStatus
    {
        Pending = 0,
        Canceled = 1,
        Paused = 2,
        Completed = 3
    }

    /// <summary>
    /// The values are -1, 0 and 1, so casting a member to int gives the sign itself.
    /// </summary>
    public enum JournalTransactionSign
    {
        Negative = -1,
        Neutral = 0,
        Positive = 1
    }

    public enum JournalWalletTransferStatus
    {
        Pending = 0,
        Accepted = 1,
        Rejected = 2
    }
}
