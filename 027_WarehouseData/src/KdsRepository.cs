using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace Warehouse.Data;

/// <summary>
/// One ordered dish, the way a kitchen meets it (KDS): the position that was
/// ordered, where it came from and who is waiting for it, how long it has been
/// waiting and whether the dish is already ready.
/// </summary>
public sealed class KdsRow
{
    /// <summary>
    /// Operation type of a sale; a sale's Acct is the sale acct, not a group id.
    /// </summary>
    public const int OperTypeSale = 2;

    /// <summary>
    /// Default operation type for a new row.
    /// </summary>
    public const int OperTypeRestaurantOrder = 33;

    /// <summary>An order waiting in the kitchen, the state a dish begins in.</summary>
    public const int StatePending = 0;

    /// <summary>Done, still on the ticket until it is taken away.</summary>
    public const int StatePrepared = 2;

    /// <summary>Taken away: it leaves the ticket.</summary>
    public const int StateServed = 3;

    /// <summary>
    /// The detail line a mark acts on.
    /// </summary>
    public long DetailId { get; set; }
    public int OperType { get; set; } = OperTypeRestaurantOrder;

    /// <summary>The order document: group id for a Restaurant order, the sale acct for a sale.</summary>
    public long Acct { get; set; }

    public long LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;

    public long PartnerId { get; set; }
    public string PartnerName { get; set; } = string.Empty;

    public long OperatorId { get; set; }
    public string OperatorName { get; set; } = string.Empty;

    public string OrderId { get; set; } = string.Empty;

    public long ItemId { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public double Quantity { get; set; }
    public string Note { get; set; } = string.Empty;

    public long GroupId { get; set; }
    public string GroupCode { get; set; } = string.Empty;

    /// <summary>
    /// The detail line this one hangs under.
    /// </summary>
    public long ParentDetailId { get; set; }

    /// <summary>
    /// True for the header of a Restaurant order: it carries the seating and
    /// the waiter, but the food is on its own detail lines.
    /// </summary>
    public bool HeaderOnly { get; set; }

    /// <summary>A row with nothing to mark comes back <c>false</c>.</summary>
    public bool CanMark { get; set; } = true;

    /// <summary>
    /// When the order was saved; AgeSeconds is how long it has waited since.
    /// </summary>
    public DateTime SavedAt { get; set; }
    public int AgeSeconds { get; set; }
    public bool Prepared { get; set; }
}

/// <summary>
/// What the action changed, and what it left alone.
/// </summary>
public sealed class KdsMarkResult
{
    /// <summary>
    /// Rows whose state the action changed; Refused counts those it left alone.
    /// </summary>
    public int Updated { get; set; }
    public int Refused { get; set; }
}
