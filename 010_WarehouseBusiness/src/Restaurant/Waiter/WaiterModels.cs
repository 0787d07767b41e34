/*
 * Defines the shapes the waiter endpoints exchange. They cover the bootstrap payload that opens
 * the page, the order and table views built from open restaurant bills, and the requests and
 * results for saving, quoting, moving lines and marking items sold out. WaiterProfile turns the
 * stored restaurant config JSON into filter ids, the price location and layout options, falling
 * back to built-in defaults when the config is missing or malformed. WaiterException carries the
 * translated messages that WaiterService throws to reject a request.
 */
using System.Text.Json.Serialization;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Restaurant;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant.Waiter;

public sealed class WaiterUser
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;
}

public sealed class WaiterTable
{
    public long Id { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

public sealed class WaiterPartner
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;
}

public sealed class WaiterGroup
{
    public long Id { get; set; }

    /// <summary>
    /// Parent group id, letting the client rebuild the group tree.
    /// </summary>
    public long ParentId { get; set; }

    public string Name { get; set; } = string.Empty;
}

public sealed class WaiterItem
{
    public long Id { get; set; }

    public long GroupId { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Code of the item's group, read in the same catalogue query.
    /// </summary>
    public string GroupCode { get; set; } = string.Empty;

    /// <summary>
    /// Gross unit price in the partner's price group, already passed through
    /// GuestCatalog.GrossPrice with the item's VAT rate.
    /// </summary>
    public double Price { get; set; }

    public bool HasImage { get; set; }

    /// <summary>
    /// True when ComboDefinition.Cache knows the item as a combo; Bootstrap sends the combo menus
    /// for exactly these ids.
    /// </summary>
    public bool IsCombo { get; set; }
}

public sealed class WaiterIngredient
{
    public string Name { get; set; } = string.Empty;

    public double Quantity { get; set; }

    public string MUnit { get; set; } = string.Empty;
}

/// <summary>
/// Bootstrap overwrites only CombineLines, OrderingMode and the grid sizes; the other values keep
/// these defaults.
/// </summary>
public sealed class WaiterSettings
{
    public int RefreshSeconds { get; set; } = 5;

    public bool CombineLines { get; set; } = true;

    /// <summary>
    /// The enum member's name as text, for example "Individual".
    /// </summary>
    public string OrderingMode { get; set; } = WaiterOrderingMode.Individual.ToString();

    /// <summary>
    /// Matches WaiterService.MaxQuantity, which the server enforces on save and move.
    /// </summary>
    public int MaxQuantity { get; set; } = 99;

    public int ItemsGridWidth { get; set; } = 5;

    public int ItemsGridHeight { get; set; } = 5;

    /// <summary>
    /// Matches WaiterService.MaxNoteLength, the cap NoteOf applies to each kitchen note.
    /// </summary>
    public int MaxNoteLength { get; set; } = 120;
}

/// <summary>
/// Built by WaiterService.Bootstrap so the page opens with one request.
/// </summary>
public sealed class WaiterBootstrap
{
    public WaiterUser User { get; set; } = null!;

    public WaiterPartner DefaultPartner { get; set; } = null!;

    public List<WaiterTable> Tables { get; set; } = new();

    public List<WaiterGroup> Groups { get; set; } = new();

    public List<WaiterItem> Items { get; set; } = new();

    public List<RestaurantModifier> Modifiers { get; set; } = new();

    public List<Warehouse.Business.Restaurant.Combo.ComboMenuDefinition> Combos { get; set; } = new();

    public WaiterSettings Settings { get; set; } = new();

    /// <summary>
    /// Sold-out ids as read from the config at bootstrap time; OrdersAndTables sends a fresh copy
    /// on each poll.
    /// </summary>
    public List<long> SoldOut { get; set; } = new();
}

public sealed class WaiterLine
{
    /// <summary>
    /// The detail id of the bill line, used as LineId when the line is moved.
    /// </summary>
    public long Id { get; set; }

    public long ItemId { get; set; }

    public string Name { get; set; } = string.Empty;

    public double Quantity { get; set; }

    /// <summary>
    /// VAT-inclusive unit price rounded to two decimals.
    /// </summary>
    public double Price { get; set; }

    /// <summary>
    /// Modifiers and free note joined with ", ".
    /// </summary>
    public string Note { get; set; } = string.Empty;

    /// <summary>
    /// Either "sent" or "ready"; Snapshot sets "ready" only for lines whose lot marks them ready.
    /// </summary>
    public string State { get; set; } = "sent";

    /// <summary>
    /// The parent line's id for a combo component, otherwise 0.
    /// </summary>
    public long ParentId { get; set; }
}

public sealed class WaiterOrder
{
    public long TableId { get; set; }

    public string TableName { get; set; } = string.Empty;

    public long PartnerId { get; set; }

    public string PartnerName { get; set; } = string.Empty;

    public long UserId { get; set; }

    public string UserName { get; set; } = string.Empty;

    public List<WaiterLine> Lines { get; set; } = new();

    public double Total => Math.Round(Lines.Sum(l => l.Quantity * l.Price), 2);
}

public sealed class WaiterTableState
{
    public long TableId { get; set; }

    /// <summary>
    /// Summed over every non-empty bill on the table, not only the caller's.
    /// </summary>
    public double Total { get; set; }

    public int Lines { get; set; }

    /// <summary>
    /// True if any line on the table is ready.
    /// </summary>
    public bool Ready { get; set; }

    /// <summary>
    /// Mine and Others can both be true when several waiters have bills on the same table.
    /// </summary>
    public bool Mine { get; set; }

    public bool Others { get; set; }
}

public sealed class WaiterOrdersResult
{
    public List<WaiterOrder> Orders { get; set; } = new();

    public List<WaiterTableState> Tables { get; set; } = new();

    public List<long> SoldOut { get; set; } = new();
}

public sealed class WaiterTransferLine
{
    /// <summary>
    /// Detail id of a parent line; combo component ids are ignored by Transfer.
    /// </summary>
    public long LineId { get; set; }

    /// <summary>
    /// Zero or at least the line's quantity moves the whole line; anything smaller splits it.
    /// </summary>
    public double Quantity { get; set; }
}

public sealed class WaiterTransferRequest
{
    public long TableId { get; set; }

    public long FromPartnerId { get; set; }

    /// <summary>
    /// Zero keeps the source table.
    /// </summary>
    public long ToTableId { get; set; }

    /// <summary>
    /// Zero keeps the source customer.
    /// </summary>
    public long ToPartnerId { get; set; }

    /// <summary>
    /// Zero keeps each line's current waiter; a positive id hands the lines over.
    /// </summary>
    public long ToUserId { get; set; }

    public List<WaiterTransferLine> Lines { get; set; } = new();
}

public sealed class WaiterSoldOutRequest
{
    public long ItemId { get; set; }

    public bool SoldOut { get; set; }
}

public sealed class WaiterLineInput
{
    public long ItemId { get; set; }

    /// <summary>
    /// Must be above 0 and at most 99, and may be fractional.
    /// </summary>
    public double Quantity { get; set; }

    /// <summary>
    /// Names not among the tenant's modifiers for the item's group are dropped.
    /// </summary>
    public string[]? Modifiers { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Option ids for a combo item; null is treated as no options.
    /// </summary>
    public long[]? ComboOptions { get; set; }
}

public sealed class WaiterSaveRequest
{
    /// <summary>
    /// Client-chosen id; a repeat within 15 minutes of a committed save returns that save's order
    /// instead of saving again.
    /// </summary>
    public string? RequestId { get; set; }

    public long TableId { get; set; }

    public long PartnerId { get; set; }

    public List<WaiterLineInput> Lines { get; set; } = new();
}

public sealed class WaiterQuoteLine
{
    public long ItemId { get; set; }

    public string Name { get; set; } = string.Empty;

    public double Quantity { get; set; }

    /// <summary>
    /// Per bundle: the parent price plus its components' share per unit.
    /// </summary>
    public double Price { get; set; }

    /// <summary>
    /// True when the line carries a promotion.
    /// </summary>
    public bool Promo { get; set; }

    public List<string> Components { get; set; } = new();
}

public sealed class WaiterTotals
{
    public double Subtotal { get; set; }

    /// <summary>
    /// What the service charge added to the subtotal.
    /// </summary>
    public double Service { get; set; }

    /// <summary>
    /// What the fiscal rounding added after the service charge.
    /// </summary>
    public double Rounding { get; set; }

    public double Total { get; set; }
}

public sealed class WaiterSaveResult
{
    public WaiterTotals? Totals { get; set; }

    public List<WaiterQuoteLine>? Quote { get; set; }

    /// <summary>
    /// Item ids from the request that no longer exist; a null input line is listed as an empty
    /// string.
    /// </summary>
    public List<string> Missing { get; set; } = new();

    /// <summary>
    /// View of the bill after the commit, or the stored one for a repeated RequestId.
    /// </summary>
    public WaiterOrder? Order { get; set; }

    public bool PrintFailed { get; set; }

    /// <summary>
    /// Kept out of the JSON; holds the kitchen print options for the caller when a ticket was asked
    /// for.
    /// </summary>
    [JsonIgnore]
    public FinalizeOperationOptions? Print { get; set; }
}

public sealed class WaiterException : Exception
{
    public WaiterException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// Which tables, partners and item groups the waiter app lists, read from the
/// restaurant config: LocationsGroupToShow / PartnersGroupToShow name the groups
/// of tables and customers, and ItemsGroupsToHide lists the item groups left
/// out. A missing config shows everything.
/// </summary>
public sealed class WaiterProfile
{
    /// <summary>
    /// Zero means every table is listed.
    /// </summary>
    public long TablesGroupId { get; set; }

    /// <summary>
    /// Zero means every partner is listed.
    /// </summary>
    public long PartnersGroupId { get; set; }

    public HashSet<long> HiddenItemGroups { get; set; } = new();

    /// <summary>
    /// Location whose price group prices the items; overridden by a positive DiscountFromLocation.
    /// </summary>
    public long PriceLocationId { get; set; } = 1;

    public bool CombineLines { get; set; } = true;

    /// <summary>
    /// Clamped to 2–8 when read from config.
    /// </summary>
    public int ItemsGridWidth { get; set; } = 5;

    /// <summary>
    /// Clamped to 2–10 when read from config.
    /// </summary>
    public int ItemsGridHeight { get; set; } = 5;

    /// <summary>
    /// Lets PrintReceiptOptions print combined lines instead of the bill's raw lines.
    /// </summary>
    public bool CombineLinesOnFinish { get; set; } = true;

    /// <summary>
    /// Builds a profile from the first restaurant config found, leaving a default for each setting
    /// that is missing or of the wrong JSON type.
    /// </summary>
    public static WaiterProfile Load()
    {
        var profile = new WaiterProfile();

        try
        {
            string? json = null;

            // The translated profile name is tried first; Distinct avoids a second lookup when it
            // equals the literal name.
            foreach (string name in new[] { Translator.GetString("Default Profile"), "Default Profile" }.Distinct())
            {
                // Only the first row's data is used, and only when it is not null.
                var rows = CustomConfig.Get("restaurant", name);

                if (rows.Count > 0 && rows[0].Data != null)
                {
                    json = System.Text.Encoding.UTF8.GetString(rows[0].Data!);
                    break;
                }
            }

            // Fallback: take any restaurant config blob.
            if (json == null)
            {
                // The query has no ORDER BY, so which blob wins among several depends on the
                // database's row order.
                using var reader = BusinessDomain.DataAccessProvider.ExecuteReader(
                    "SELECT Data FROM customconfig WHERE Category = 'restaurant'");
                // The loop stops at the first non-empty blob.
                while (reader.Read() && json == null)
                {
                    if (reader.GetValue(0) is byte[] raw && raw.Length > 0)
                        json = System.Text.Encoding.UTF8.GetString(raw);
                }
            }

            // No config at all leaves every default in place.
            if (string.IsNullOrWhiteSpace(json))
                return profile;

            using var document = System.Text.Json.JsonDocument.Parse(json);
            var root = document.RootElement;

            // A profile may be stored as a list; take the first object.
            System.Text.Json.JsonElement element = root.ValueKind == System.Text.Json.JsonValueKind.Array
                ? root.EnumerateArray().FirstOrDefault(e => e.ValueKind == System.Text.Json.JsonValueKind.Object)
                : root;

            // An array with no object yields an undefined element, which also returns the
            // defaults.
            if (element.ValueKind != System.Text.Json.JsonValueKind.Object)
                return profile;

            // Reads a nested key. Example: {"LocationsGroupToShow": {"Key": 7}} gives 7, while a
            // bare 7 gives 0.
            profile.TablesGroupId = Key(element, "LocationsGroupToShow");
            long discountFrom = Key(element, "DiscountFromLocation");

            // A configured price location overrides the default one.
            if (discountFrom > 0) profile.PriceLocationId = discountFrom;

            profile.PartnersGroupId = Key(element, "PartnersGroupToShow");

            // Only true JSON booleans count; strings such as "true" keep the default.
            if (element.TryGetProperty("CombineOperationDetailsWhileOrdering", out var combine)
                && (combine.ValueKind == System.Text.Json.JsonValueKind.True
                    || combine.ValueKind == System.Text.Json.JsonValueKind.False))
            {
                profile.CombineLines = combine.GetBoolean();
            }

            // Out-of-range values are clamped, not rejected. Example: a width of 12 becomes 8 and
            // a height of 1 becomes 2.
            profile.ItemsGridWidth = Grid(element, "ItemsGridWidth", profile.ItemsGridWidth, 2, 8);
            profile.ItemsGridHeight = Grid(element, "ItemsGridHeight", profile.ItemsGridHeight, 2, 10);

            if (element.TryGetProperty("CombineOperationDetailsOnFinish", out var combineFinish)
                && (combineFinish.ValueKind == System.Text.Json.JsonValueKind.True
                    || combineFinish.ValueKind == System.Text.Json.JsonValueKind.False))
            {
                profile.CombineLinesOnFinish = combineFinish.GetBoolean();
            }

            if (element.TryGetProperty("ItemsGroupsToHide", out var hidden) && hidden.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                foreach (var item in hidden.EnumerateArray())
                {
                    // Non-numeric entries and numbers that are not whole Int64 values are skipped.
                    if (item.ValueKind == System.Text.Json.JsonValueKind.Number && item.TryGetInt64(out long id))
                        profile.HiddenItemGroups.Add(id);
                }
            }

        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or InvalidOperationException or FormatException)
        {
        }

        // A parse or format failure partway through still returns the fields set before it; other
        // exception types propagate.
        return profile;
    }

    /// <summary>
    /// Reads an Int32 setting and clamps it into min..max, or returns the fallback when it is
    /// absent or not an integer.
    /// </summary>
    private static int Grid(System.Text.Json.JsonElement element, string property, int fallback, int min, int max)
    {
        if (element.TryGetProperty(property, out var value)
            && value.ValueKind == System.Text.Json.JsonValueKind.Number
            && value.TryGetInt32(out int number))
        {
            return Math.Max(min, Math.Min(max, number));
        }

        return fallback;
    }

    /// <summary>
    /// Returns the numeric "Key" of an object property, or 0 when the property, its shape or its
    /// number does not fit.
    /// </summary>
    private static long Key(System.Text.Json.JsonElement element, string property)
    {
        if (element.TryGetProperty(property, out var node) && node.ValueKind == System.Text.Json.JsonValueKind.Object
            && node.TryGetProperty("Key", out var key) && key.ValueKind == System.Text.Json.JsonValueKind.Number && key.TryGetInt64(out long id))
        {
            return id;
        }

        return 0;
    }
}
