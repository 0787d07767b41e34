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

public abstract partial class DataProvider
{
    /// <summary>The lines of one source that the kitchen still has to see, with their kitchen state.</summary>
    private const string KdsSelect = @"
        SELECT o.ID AS DetailId, o.OperType AS OperType, o.Acct AS Acct, o.ObjectID AS LocationId, COALESCE(l.Name, '') AS LocationName,
               o.PartnerID AS PartnerId, COALESCE(p.Company, '') AS PartnerName, o.OperatorID AS OperatorId, COALESCE(u.Name, '') AS OperatorName,
               COALESCE(o.OrderId, '') AS OrderId, o.GoodID AS ItemId, g.Name AS ItemName, o.Qtty AS Quantity, COALESCE(o.Note, '') AS Note,
               g.GroupID AS GroupId, COALESCE(gg.Code, '') AS GroupCode, COALESCE(o.ParentDetailID, 0) AS ParentDetailId,
               COALESCE(o.UserRealTime, o.Date) AS SavedAt,
               CASE WHEN COALESCE(kl.State, 0) >= @prepared THEN 1 ELSE 0 END AS Prepared
          FROM {0} o
          INNER JOIN goods g ON g.ID = o.GoodID
          LEFT JOIN goodsgroups gg ON gg.ID = ABS(g.GroupID)
          LEFT JOIN objects l ON l.ID = o.ObjectID
          LEFT JOIN partners p ON p.ID = o.PartnerID
          LEFT JOIN users u ON u.ID = o.OperatorID
          LEFT JOIN kds_lines kl ON kl.OperType = o.OperType AND kl.DetailID = o.ID
         WHERE o.OperType = @operType AND o.Qtty <> 0 AND COALESCE(kl.State, 0) < @served
           AND (@locationGroup <= 0 OR ABS(l.GroupID) = @locationGroup) AND {1}";

    /// <summary>
    /// The lines for the kitchen display: the open restaurant orders (not billed yet) and, with
    /// fast food, the sales of the last hours; lines that were served are left out.
    /// </summary>
    public List<KdsRow> GetKdsRows(bool includeRestaurant, bool includeFastFood, int fastFoodHours, long locationGroupId)
    {
        DateTime now = DateTime.Now;
        var rows = new List<KdsRow>();
        var common = new[] { new DbParam("prepared", KdsRow.StatePrepared), new DbParam("served", KdsRow.StateServed), new DbParam("locationGroup", locationGroupId) };
        if (includeRestaurant)
            rows.AddRange(ExecuteList<KdsRow>(string.Format(KdsSelect, "operationstemp", "o.Acct <= 0"),
                common.Append(new DbParam("operType", KdsRow.OperTypeRestaurantOrder)).ToArray()));
        if (includeFastFood)
            rows.AddRange(ExecuteList<KdsRow>(string.Format(KdsSelect, "operations", "COALESCE(o.UserRealTime, o.Date) >= @since"),
                common.Concat(new[] { new DbParam("operType", KdsRow.OperTypeSale), new DbParam("since", now.AddHours(-fastFoodHours)) }).ToArray()));

        foreach (KdsRow row in rows)
            row.AgeSeconds = Math.Max(0, (int) (now - row.SavedAt).TotalSeconds);
        return rows.OrderBy(r => r.SavedAt).ThenBy(r => r.DetailId).ToList();
    }

    /// <summary>
    /// Marks the lines prepared, or back to pending, for the user. A line that is gone (billed,
    /// deleted), was served or is already in that state is left alone and counted as refused. A
    /// restaurant order's line also gets the ready lot that the waiter's screens show.
    /// </summary>
    public KdsMarkResult MarkKdsLines(int operType, IList<long> detailIds, bool prepared, long userId)
    {
        var result = new KdsMarkResult();
        int state = prepared ? KdsRow.StatePrepared : KdsRow.StatePending;
        bool order = operType == KdsRow.OperTypeRestaurantOrder;
        string line = order ? "SELECT COUNT(*) FROM operationstemp WHERE ID = @id AND OperType = @operType AND Acct <= 0" :
            "SELECT COUNT(*) FROM operations WHERE ID = @id AND OperType = @operType";
        using var transaction = new DbTransaction(this);
        foreach (long id in (detailIds ?? new long[0]).Distinct()) {
            var parameters = new[] {
                new DbParam("id", id), new DbParam("operType", operType), new DbParam("state", state),
                new DbParam("userId", userId), new DbParam("now", DateTime.Now)
            };
            int? current = ExecuteScalar<int?>("SELECT State FROM kds_lines WHERE OperType = @operType AND DetailID = @id", parameters);
            if (ExecuteScalar<long>(line, parameters) == 0 || current >= KdsRow.StateServed || (current ?? KdsRow.StatePending) == state) {
                result.Refused++;
                continue;
            }

            if (current == null)
                ExecuteNonQuery("INSERT INTO kds_lines (OperType, DetailID, State, ChangedAt, UserID) VALUES (@operType, @id, @state, @now, @userId)", parameters);
            else
                ExecuteNonQuery("UPDATE kds_lines SET State = @state, ChangedAt = @now, UserID = @userId WHERE OperType = @operType AND DetailID = @id", parameters);
            if (order)
                ExecuteNonQuery(prepared ? "UPDATE operationstemp SET Lot = '-1' WHERE ID = @id" : "UPDATE operationstemp SET Lot = 'NA' WHERE ID = @id AND Lot = '-1'", parameters);
            result.Updated++;
        }
        transaction.Complete();
        return result;
    }
}
