/*
 * Reads the open ticket lines of one table and turns them, together with the desk's request rows,
 * into the state a handheld shows; nothing here writes. TableLines returns flat rows ordered by
 * save time. State groups those rows into accounts keyed by location, partner and operator, and
 * numbers the accounts by their earliest line. Account splits each account into rounds by time gap
 * and computes its totals. Project converts each request row, decoding order lines from its JSON
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant.Guest;

/// <summary>One posted or being-built round line of a table account.</summary>
public sealed class GuestTicketLine
{
    /// <summary>
    /// Row ID of the ticket line; used as the tie-breaker when two lines share a save time.
    /// </summary>
    public long DetailId { get; set; }
    public long LocationId { get; set; }
    public long PartnerId { get; set; }
    public string PartnerName { get; set; } = string.Empty;
    public long OperatorId { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public string MUnit { get; set; } = string.Empty;
    public double Quantity { get; set; }
    public double PriceOut { get; set; }
    public double VatOut { get; set; }
    public double Discount { get; set; }
    public double ItemVatRate { get; set; }
    public string Note { get; set; } = string.Empty;
    public DateTime SavedAt { get; set; }
    /// <summary>
    /// True when the row's Lot column is '-1'.
    /// </summary>
    public bool Prepared { get; set; }
    /// <summary>
    /// True only when a joined kitchen line has a state at or above StateServed; with no kitchen
    /// line the LEFT JOIN yields NULL, the CASE falls to 0, and this is false.
    /// </summary>
    public bool Served { get; set; }
}

public sealed class GuestFeatures
{
    public bool Ordering { get; set; }
    public bool Call { get; set; }
    public bool Bill { get; set; }
    /// <summary>
    /// Features always sets this to false, whatever the settings say.
    /// </summary>
    public bool Payment { get; set; }
}

public sealed class GuestTableView
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}

public sealed class GuestLineView
{
    public string ItemName { get; set; } = string.Empty;
    public double Quantity { get; set; }
    public string MUnit { get; set; } = string.Empty;
    public double Price { get; set; }
    public double Total { get; set; }
    /// <summary>
    /// Account sets one of "served", "ready" or "sent"; "sent" is also the default.
    /// </summary>
    public string State { get; set; } = "sent";
    public IReadOnlyList<string> Modifiers { get; set; } = Array.Empty<string>();
    public string Note { get; set; } = string.Empty;
}

public sealed class GuestRoundView
{
    public DateTime At { get; set; }
    public List<GuestLineView> Lines { get; } = new List<GuestLineView>();
}

public sealed class GuestAccountView
{
    public string Key { get; set; } = string.Empty;
    /// <summary>
    /// One-based position of the account, counted in order of each account's first line.
    /// </summary>
    public int Number { get; set; }
    public string PartnerName { get; set; } = string.Empty;
    public DateTime? OpenedAt { get; set; }
    /// <summary>
    /// The line discount shared by every line of the account, or 0 when the lines disagree.
    /// </summary>
    public double DiscountPercent { get; set; }
    public bool VatExempt { get; set; }
    public double Total { get; set; }
    public double TotalPlusVat { get; set; }
    public List<GuestRoundView> Rounds { get; } = new List<GuestRoundView>();
}

public sealed class GuestRequestView
{
    public long Id { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime? HandledAt { get; set; }
    public string HandledNote { get; set; } = string.Empty;
    /// <summary>
    /// Null unless the request is an order; order requests get a list, empty when the payload
    /// cannot be read.
    /// </summary>
    public List<GuestOrderLine> Lines { get; set; }
}

public sealed class GuestPairingView
{
    public bool Required { get; set; }
    public bool Paired { get; set; }
}

public sealed class GuestStateView
{
    public GuestTableView Table { get; set; } = new GuestTableView();
    public GuestFeatures Features { get; set; } = new GuestFeatures();
    /// <summary>
    /// State never changes this default, so the view always reports pairing as not required and
    /// already paired.
    /// </summary>
    public GuestPairingView Pairing { get; set; } = new GuestPairingView { Required = false, Paired = true };
    public List<GuestAccountView> Accounts { get; } = new List<GuestAccountView>();
    public List<GuestRequestView> Requests { get; } = new List<GuestRequestView>();
    public bool VatIncluded { get; set; }
    public DateTime ServerTime { get; set; }
}

/// <summary>
/// The read side of the handheld: accounts of the opened table ticket joined to item names and the
/// kitchen progress, and the desk's own request records. Read-only.
/// </summary>
public static class GuestBoard
{
    /// <summary>The kitchen line state from which a line counts as served.</summary>
    public const int StateServed = 3;

    /// <summary>
    /// A null settings object falls back to the defaults of a new GuestSettings.
    /// </summary>
    public static GuestFeatures Features(GuestSettings settings)
    {
        GuestSettings s = settings ?? new GuestSettings();
        return new GuestFeatures
        {
            Ordering = s.AllowOrdering,
            Call = s.AllowCall,
            Bill = s.AllowBill,
            Payment = false,
        };
    }

    /// <summary>
    /// Keeps only rows with OperType 33, Acct &lt;= 0 and a nonzero quantity at the given location,
    /// and orders them by save time, then ID. SavedAt falls back to Date when UserRealTime is NULL,
    /// and goods without a VAT group get rate 0.
    /// </summary>
    public static List<GuestTicketLine> TableLines(long tableId)
    {
        List<GuestTicketLine> rows = new List<GuestTicketLine>();
        using (IDataReader r = BusinessDomain.DataAccessProvider.ExecuteReader(
            @"
                SELECT o.ID AS DetailId, o.ObjectID AS LocationId, o.PartnerID AS PartnerId, COALESCE(p.Company, '') AS PartnerName,
                       o.OperatorID AS OperatorId, COALESCE(g.Name, '') AS ItemName, COALESCE(g.Measure1, '') AS MUnit,
                       o.Qtty AS Quantity, o.PriceOut AS PriceOut, o.VATOut AS VatOut, COALESCE(o.Discount, 0) AS Discount,
                       COALESCE(vg.VATValue, 0) AS ItemVatRate, COALESCE(o.Note, '') AS Note,
                       COALESCE(o.UserRealTime, o.Date) AS SavedAt,
                       CASE WHEN o.Lot = '-1' THEN 1 ELSE 0 END AS Prepared,
                       CASE WHEN kl.State >= " + StateServed + @" THEN 1 ELSE 0 END AS Served
                  FROM operationstemp o
                  INNER JOIN goods g ON g.ID = o.GoodID
                  LEFT JOIN vatgroups vg ON vg.ID = g.TaxGroup
                  LEFT JOIN partners p ON p.ID = o.PartnerID
                  LEFT JOIN kds_lines kl ON kl.OperType = 33 AND kl.DetailID = o.ID
                 WHERE o.OperType = 33 AND o.Acct <= 0 AND o.Qtty <> 0 AND o.ObjectID = @location
                 ORDER BY SavedAt, o.ID", new DbParam[] { new DbParam("location", tableId) }))
        {
            // Each reader row becomes one GuestTicketLine; flags arrive as 0/1 integers and are
            // compared to 0.
            while (r.Read())
            {
                rows.Add(new GuestTicketLine
                {
                    DetailId = GuestDb.Long(r, "DetailId"),
                    LocationId = GuestDb.Long(r, "LocationId"),
                    PartnerId = GuestDb.Long(r, "PartnerId"),
                    PartnerName = GuestDb.Text(r, "PartnerName"),
                    OperatorId = GuestDb.Long(r, "OperatorId"),
                    ItemName = GuestDb.Text(r, "ItemName"),
                    MUnit = GuestDb.Text(r, "MUnit"),
                    Quantity = GuestDb.Double(r, "Quantity"),
                    PriceOut = GuestDb.Double(r, "PriceOut"),
                    VatOut = GuestDb.Double(r, "VatOut"),
                    Discount = GuestDb.Double(r, "Discount"),
                    ItemVatRate = GuestDb.Double(r, "ItemVatRate"),
                    Note = GuestDb.Text(r, "Note"),
                    SavedAt = GuestDb.Date(r, "SavedAt"),
                    Prepared = GuestDb.Long(r, "Prepared") != 0,
                    Served = GuestDb.Long(r, "Served") != 0,
                });
            }
        }
        return rows;
    }

    /// <summary>
    /// Assembles the table state from the ticket lines and the requests.
    /// </summary>
    public static GuestStateView State(
        GuestTableView table,
        IEnumerable<GuestTicketLine> rows,
        bool vatIncluded,
        GuestFeatures features,
        IEnumerable<GuestRequestRow> requests,
        DateTime now,
        long defaultPartnerId)
    {
        // A null table or null features are replaced with empty instances so callers never see
        // nulls there.
        GuestStateView state = new GuestStateView
        {
            Table = table ?? new GuestTableView(),
            VatIncluded = vatIncluded,
            Features = features ?? new GuestFeatures(),
            ServerTime = now,
        };
        // The ticket is the tuple (location, partner, operator).
        List<List<GuestTicketLine>> accounts = (rows ?? Enumerable.Empty<GuestTicketLine>())
            .GroupBy(r => r.LocationId + ":" + r.PartnerId + ":" + r.OperatorId)
            .Select(g => g.OrderBy(l => l.SavedAt).ThenBy(l => l.DetailId).ToList())
            .OrderBy(g => g[0].SavedAt)
            .ToList();
        // The accounts are sorted by their first line's time; because OrderBy is stable, ties keep
        // the order in which each key first appears in the rows. The pre-increment makes the first
        // account number 1.
        int number = 0;
        foreach (List<GuestTicketLine> account in accounts)
        {
            state.Accounts.Add(Account(account, vatIncluded, ++number, defaultPartnerId));
        }
        // Null request rows are dropped, and the remaining rows are listed newest first.
        foreach (GuestRequestRow row in (requests ?? Enumerable.Empty<GuestRequestRow>())
            .Where(r => r != null)
            .OrderByDescending(r => r.CreatedAt))
        {
            state.Requests.Add(Project(row));
        }
        return state;
    }

    /// <summary>
    /// Expects a non-empty list already sorted by SavedAt, then DetailId, as State supplies it;
    /// lines[0] is therefore the account's opening line.
    /// </summary>
    private static GuestAccountView Account(
        List<GuestTicketLine> lines, bool vatIncluded, int number, long defaultPartnerId)
    {
        // The opening line alone supplies the key, the partner name and OpenedAt.
        GuestTicketLine first = lines[0];
        // Each sum is rounded once, at the end. With VAT included, PriceOut 12.10, VatOut 2.10 and
        // quantity 2 give Total 20.00 and TotalPlusVat 24.20. With VAT excluded, PriceOut 10.00,
        // VatOut 2.10 and quantity 2 give the same figures.
        GuestAccountView account = new GuestAccountView
        {
            Key = first.LocationId + ":" + first.PartnerId + ":" + first.OperatorId,
            Number = number,
            // The default account shows no partner name.
            PartnerName = first.PartnerId == defaultPartnerId ? string.Empty : (first.PartnerName ?? string.Empty),
            OpenedAt = first.SavedAt,
            Total = Math.Round(lines.Sum(l => (vatIncluded ? l.PriceOut - l.VatOut : l.PriceOut) * l.Quantity), 2),
            TotalPlusVat = Math.Round(lines.Sum(l => (vatIncluded ? l.PriceOut : l.PriceOut + l.VatOut) * l.Quantity), 2),
        };
        // Discounts are compared after rounding to cents, so 10 and 10.004 count as one value
        // (10). A mix of 10 and 5 yields 0.
        List<double> discounts = lines.Select(l => Math.Round(l.Discount, 2)).Distinct().ToList();
        account.DiscountPercent = discounts.Count == 1 ? discounts[0] : 0d;
        // True only when every line carries zero VAT although its item has a positive rate; one
        // line of a 0% item makes this false.
        account.VatExempt = lines.All(l => l.VatOut == 0d && l.ItemVatRate > 0d);

        // A new round starts when a line is more than KdsBoard.CourseTolerance after the round's
        // first line, not after the previous line. A slow trickle of lines can therefore still
        // split.
        GuestRoundView round = null;
        foreach (GuestTicketLine l in lines)
        {
            if (round == null || l.SavedAt - round.At > KdsBoard.CourseTolerance)
            {
                round = new GuestRoundView { At = l.SavedAt };
                account.Rounds.Add(round);
            }
            KdsNote.Parts parts = KdsNote.Parse(l.Note);
            // The unit price is rounded before it is multiplied, so line totals can differ by a
            // cent from the account total, which rounds only the sum.
            double unitPrice = Math.Round(vatIncluded ? l.PriceOut : l.PriceOut + l.VatOut, 2);
            // Served takes precedence over prepared: a line flagged both shows "served".
            round.Lines.Add(new GuestLineView
            {
                ItemName = l.ItemName ?? string.Empty,
                Quantity = l.Quantity,
                MUnit = l.MUnit ?? string.Empty,
                Price = unitPrice,
                Total = Math.Round(unitPrice * l.Quantity, 2),
                State = l.Served ? "served" : l.Prepared ? "ready" : "sent",
                Modifiers = parts.Modifiers,
                Note = parts.Note,
            });
        }
        return account;
    }

    /// <summary>
    /// Non-order kinds leave Lines null. For orders, FromJson returns null on blank or malformed
    /// JSON or on a payload with no lines, and the view then gets an empty list.
    /// </summary>
    public static GuestRequestView Project(GuestRequestRow row)
    {
        GuestRequestView view = new GuestRequestView
        {
            Id = row.Id,
            Kind = GuestRequestRules.KindName(row.Kind),
            State = GuestRequestRules.StateName(row.State),
            CreatedAt = row.CreatedAt,
            HandledAt = row.HandledAt,
            HandledNote = row.HandledNote ?? string.Empty,
        };
        // Only order requests carry lines.
        if (row.Kind == GuestRequestKind.Order)
        {
            view.Lines = GuestOrderPayload.FromJson(row.Payload)?.Lines ?? new List<GuestOrderLine>();
        }
        return view;
    }
}
