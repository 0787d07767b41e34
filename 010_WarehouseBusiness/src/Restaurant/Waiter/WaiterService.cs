/*
 * Runs the waiter app's server side. It builds the bootstrap catalogue from the restaurant
 * profile, reads open restaurant bills into per-table views, and writes new lines, quotes, receipt
 * print options, line moves and the sold-out list. Save, Transfer and SetSoldOut run under one
 * static lock, so in this process they happen one at a time. Saves remember their RequestId for
 * fifteen minutes, so a resend returns the first result. Item prices come from the partner's price
 * group at the profile's price location, enabled price rules adjust each new line, and receipts
 * and quotes add the service charge and then the fiscal rounding.
 */
namespace Warehouse.Business.Restaurant.Waiter;

using System.Collections.Concurrent;
using System.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Restaurant;
using Warehouse.Business.Restaurant.Combo;
using Warehouse.Business.Restaurant.Guest;
using Warehouse.Data;
using Warehouse.Data.Model;

/// <summary>
///     The waiter application's logic and data.
/// </summary>
public static class WaiterService
{
    /// <summary>
    /// Checked before the lock is taken, so oversized requests are rejected cheaply.
    /// </summary>
    public const int MaxLines = 40;
    /// <summary>
    /// Shared cap for Save and Transfer quantities.
    /// </summary>
    public const int MaxQuantity = 99;
    /// <summary>
    /// Passed to RestaurantNote.Clean for each line's free note.
    /// </summary>
    public const int MaxNoteLength = 120;

    /// <summary>Lot of a line that is shown as ready.</summary>
    private const string ReadyLot = "-1";

    /// <summary>Registry group holding the 86'd items; one document stores them all.</summary>
    private const string SoldOutCategory = "waiter";
    /// <summary>
    /// Together with the category and empty key and subkey, this picks the single config row that
    /// holds the list.
    /// </summary>
    private const string SoldOutProfile = "SoldOut";

    /// <summary>
    /// RequestId mapped to the result of a committed save; Save drops entries older than 15 minutes
    /// before each lookup.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Done> recent = [];
    /// <summary>
    /// Serialises Save, Transfer and SetSoldOut, so read-check-write sequences on bills and the
    /// sold-out list do not interleave within this process.
    /// </summary>
    private static readonly object saving = new();

    private static DataProvider Db => BusinessDomain.DataAccessProvider;

    /// <summary>Everything the page needs to open, in one round-trip.</summary>
    public static WaiterBootstrap Bootstrap(long userId, WaiterOrderingMode mode = WaiterOrderingMode.Individual)
    {
        // The profile is loaded once here and passed on, so the tables, items and prices all come
        // from the same config read.
        var profile = WaiterProfile.Load();
        var partner = DefaultPartner(profile);
        // Without a default partner, prices are taken for partner id 1.
        var priceGroup = Operation.GetPriceGroup(partner?.Id ?? 1, profile.PriceLocationId);
        var items = LoadItems(priceGroup, profile);
        var groups = LoadGroups(items, profile);
        // Read straight from the config rather than SoldOutList; it is also used to mark combo
        // options as unavailable.
        var soldOut = SoldOutItems();

        return new WaiterBootstrap
        {
            User = new WaiterUser { Id = userId, Name = UserName(userId) },
            Tables = LoadTables(profile),
            Groups = groups,
            Items = items,
            Modifiers = RestaurantModifiers.Load(),
            DefaultPartner = partner,
            SoldOut = soldOut,
            Combos = ComboMenu.For(
                items.Where(i => i.IsCombo).Select(i => i.Id),
                priceGroup,
                new HashSet<long>(soldOut)),
            Settings = new WaiterSettings
            {
                CombineLines = profile.CombineLines,
                OrderingMode = mode.ToString(),
                ItemsGridWidth = profile.ItemsGridWidth,
                ItemsGridHeight = profile.ItemsGridHeight,
            },
        };
    }

    /// <summary>
    /// Returns the user's name, or the id as text when there is no row or the read fails with a
    /// data or invalid-operation error.
    /// </summary>
    public static string UserName(long userId)
    {
        try
        {
            using var reader = Db.ExecuteReader("SELECT Name FROM users WHERE ID = @id", new DbParam("id", userId));
            if (reader.Read())
            {
                return GuestDb.Text(reader, "Name");
            }
        }
        catch (Exception ex) when (ex is DataException or InvalidOperationException)
        {
        }

        return userId.ToString();
    }

    // --- catalogue -----------------------------------------------------------------------------

    public static List<WaiterTable> LoadTables(WaiterProfile profile)
    {
        // Left empty when no tables group is configured, which turns the group filter below off.
        var allowedGroups = new HashSet<long>();
        // The configured group and every group whose code begins with its code are allowed.
        // Example: a group coded "01" also admits groups coded "0101" and "01B".
        if (profile.TablesGroupId > 0)
        {
            string? code = null;
            var groups = new List<KeyValuePair<long, string>>();
            using (var reader = Db.ExecuteReader("SELECT ID, COALESCE(Code, '') AS Code FROM objectsgroups"))
            {
                while (reader.Read())
                {
                    // Ids are compared by absolute value, matching ABS(o.GroupID) in the table
                    // query.
                    long id = Math.Abs(GuestDb.Long(reader, "ID"));
                    string groupCode = GuestDb.Text(reader, "Code");
                    groups.Add(new KeyValuePair<long, string>(id, groupCode));
                    if (id == profile.TablesGroupId)
                    {
                        code = groupCode;
                    }
                }
            }

            // Added even if no group has that id, in which case only tables with exactly that
            // group id pass.
            allowedGroups.Add(profile.TablesGroupId);
            // An empty code would prefix-match every group, so the prefix widening is skipped.
            if (!string.IsNullOrEmpty(code))
            {
                foreach (var group in groups)
                {
                    if (group.Value.StartsWith(code, StringComparison.Ordinal))
                    {
                        allowedGroups.Add(group.Key);
                    }
                }
            }
        }

        var tables = new List<WaiterTable>();
        // Rows with ID 0 or 1 and deleted rows are never listed.
        using (var reader = Db.ExecuteReader(
                   """
                   SELECT o.ID, COALESCE(o.Code, '') AS Code, COALESCE(o.Name, '') AS Name, ABS(o.GroupID) AS GroupId
                     FROM objects o
                    WHERE o.ID > 1 AND o.Deleted = 0
                    ORDER BY o.Code, o.Name
                   """))
        {
            while (reader.Read())
            {
                // GroupId already comes out of SQL as an absolute value.
                if (allowedGroups.Count > 0 && !allowedGroups.Contains(GuestDb.Long(reader, "GroupId")))
                {
                    continue;
                }

                tables.Add(new WaiterTable
                {
                    Id = GuestDb.Long(reader, "ID"),
                    Code = GuestDb.Text(reader, "Code"),
                    Name = GuestDb.Text(reader, "Name"),
                });
            }
        }

        // The SQL order is replaced by a natural sort, so "T2" comes before "T10"; the Name sort
        // only breaks ties between equal codes.
        return tables.OrderBy(t => t.Code, NaturalComparer.Instance).ThenBy(t => t.Name, NaturalComparer.Instance).ToList();
    }

    /// <summary>
    ///     The catalogue the guest terminals sell from - one query, one group tree, one price
    ///     grouping.
    /// </summary>
    public static List<WaiterItem> LoadItems(PriceGroup priceGroup, WaiterProfile profile)
    {
        // Read once for all rows; a missing configuration counts as VAT not included.
        bool vatIncluded = VatIncluded;
        // The price column depends on the price group and is spliced into the SQL text, while the
        // filters use no parameters.
        string priceColumn = "g." + GuestCatalog.PriceColumn(priceGroup);
        var items = new List<WaiterItem>();

        // Item ids 0 and 1 and rows with Deleted = -1 are excluded; the image subquery is
        // DISTINCT, so several images still give one row per item.
        using (var reader = Db.ExecuteReader(
                   $"""
                    SELECT g.ID, COALESCE(g.Name, '') AS Name, ABS(g.GroupID) AS GroupId, COALESCE(gg.Code, '') AS GroupCode,
                           COALESCE(gg.Name, '') AS GroupName, COALESCE({priceColumn}, 0) AS Price,
                           COALESCE(vg.VATValue, 0) AS VatRate, COALESCE(g.Type, 0) AS Type,
                           CASE WHEN im.GoodsID IS NULL THEN 0 ELSE 1 END AS HasImage
                      FROM goods g
                      LEFT JOIN goodsgroups gg ON gg.ID = ABS(g.GroupID)
                      LEFT JOIN vatgroups vg ON vg.ID = g.TaxGroup
                      LEFT JOIN (SELECT DISTINCT GoodsID FROM goodsimages) im ON im.GoodsID = g.ID
                     WHERE g.ID > 1 AND g.Deleted <> -1
                     ORDER BY gg.Code, g.Name
                    """))
        {
            while (reader.Read())
            {
                // Items in a group whose name starts with "-" are left out.
                if (GuestDb.Text(reader, "GroupName").StartsWith("-", StringComparison.Ordinal))
                {
                    continue;
                }

                long groupId = GuestDb.Long(reader, "GroupId");
                // A null profile hides no groups.
                if (profile != null && profile.HiddenItemGroups.Contains(groupId))
                {
                    continue;
                }

                // Items with type flag 32 are never orderable from here.
                if (((int)GuestDb.Long(reader, "Type") & 32) != 0)
                {
                    continue;
                }

                // The price column value is converted by GuestCatalog.GrossPrice using the item's
                // VAT rate and the VAT-included setting.
                items.Add(new WaiterItem
                {
                    Id = GuestDb.Long(reader, "ID"),
                    Name = GuestDb.Text(reader, "Name"),
                    GroupId = groupId,
                    GroupCode = GuestDb.Text(reader, "GroupCode"),
                    Price = GuestCatalog.GrossPrice(GuestDb.Double(reader, "Price"), GuestDb.Double(reader, "VatRate"), vatIncluded),
                    HasImage = GuestDb.Long(reader, "HasImage") != 0,
                    IsCombo = ComboDefinition.Cache.IsCombo(GuestDb.Long(reader, "ID")),
                });
            }
        }

        return items;
    }

    /// <summary>
    /// Only the visible items' ids and group ids are passed, so hidden, "-"-prefixed and type-32
    /// items count for no group.
    /// </summary>
    private static List<WaiterGroup> LoadGroups(List<WaiterItem> items, WaiterProfile profile)
    {
        var menu = items.Select(i => new GuestMenuItem { Id = i.Id, GroupId = i.GroupId }).ToList();
        return [.. GuestCatalog.PruneEmpty(GuestCatalog.LoadGroups(), menu)
            .Select(g => new WaiterGroup { Id = g.Id, Name = g.Name, ParentId = g.ParentId })];
    }

    /// <summary>The per-partner price list, for when the customer changes.</summary>
    public static Dictionary<long, double> PricesFor(long partnerId)
    {
        // Uses the same filtered catalogue as Bootstrap, so hidden items have no price entry; the
        // profile is reloaded on each call.
        var profile = WaiterProfile.Load();
        return LoadItems(Operation.GetPriceGroup(partnerId, profile.PriceLocationId), profile)
            .ToDictionary(i => i.Id, i => i.Price);
    }

    /// <summary>
    ///     The recipe an item is made from.
    /// </summary>
    public static List<WaiterIngredient> Ingredients(long itemId)
    {
        // Lists the OperType 20 rows under the lowest Acct of this item's OperType 21 rows, in row
        // id order. The two type codes are fixed in the text and only the item id is a parameter.
        // With no matching row the subquery yields NULL, no Acct equals it, and the list is empty.
        var list = new List<WaiterIngredient>();
        using var reader = Db.ExecuteReader(
            $"""
             SELECT COALESCE(g.Name, '') AS Name, o.Qtty AS Qtty, COALESCE(g.Measure1, '') AS MUnit
               FROM operations o
               LEFT JOIN goods g ON g.ID = o.GoodID
              WHERE o.OperType = {20}
                AND o.Acct = (SELECT MIN(p.Acct) FROM operations p
                               WHERE p.OperType = {21} AND p.GoodID = @item)
              ORDER BY o.ID
             """,
            new DbParam("item", itemId));
        while (reader.Read())
        {
            list.Add(
                new WaiterIngredient
        {
                    Name = GuestDb.Text(reader, "Name"),
                    Quantity = GuestDb.Double(reader, "Qtty"),
                    MUnit = GuestDb.Text(reader, "MUnit"),
                });
        }

        return list;
    }

    // --- partners ------------------------------------------------------------------------------

    public static WaiterPartner? DefaultPartner(WaiterProfile profile)
    {
        // The first partner that passes the profile's group filter, in Code and Company order.
        var found = FindPartners(null, profile, 1).FirstOrDefault();
        if (found != null)
        {
            return found;
        }

        // Falls back to partner id 1 from the cache, and returns null if even that is missing.
        var cached = Partner.Cache.GetById(1);
        return cached == null ? null : new WaiterPartner { Id = cached.Id, Name = cached.Name };
    }

    /// <summary>
    ///     The full customer list is far too big for a picker, so it is filtered as you type. The
    ///     default customer goes first when it matches.
    /// </summary>
    public static List<WaiterPartner> SearchPartners(string? text, int limit = 40)
    {
        // The profile is reloaded on each search, so config changes apply at once.
        var profile = WaiterProfile.Load();
        var found = FindPartners(text, profile, limit);
        // Computed separately, so the default partner can be offered even when the group filter or
        // limit left it out.
        var fallback = DefaultPartner(profile);
        string query = (text ?? string.Empty).Trim();
        // The default is prepended only when it is not already listed and its name contains the
        // trimmed query, case-insensitively. The result can therefore hold limit + 1 entries, for
        // example 41 for the default limit of 40.
        if (fallback != null && found.All(p => p.Id != fallback.Id) &&
            (query.Length == 0 || fallback.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0))
        {
            found.Insert(0, fallback);
        }

        return found;
    }

    private static List<WaiterPartner> FindPartners(string? text, WaiterProfile profile, int limit)
    {
        var found = new List<WaiterPartner>();
        // Normalised once so each name comparison is a plain lower-case Contains.
        text = (text ?? string.Empty).Trim().ToLowerInvariant();

        // Every non-deleted partner is read in order and filtered in memory; reading stops once
        // limit matches are collected.
        using var reader = Db.ExecuteReader(
            """
            SELECT ID, COALESCE(Company, '') AS Company, ABS(GroupID) AS GroupId
              FROM partners
             WHERE ID > 0 AND Deleted = 0
             ORDER BY Code, Company
            """);

        while (reader.Read() && found.Count < limit)
        {
            // An exact group match with no prefix widening, unlike the table filter.
            if (profile.PartnersGroupId > 0 && GuestDb.Long(reader, "GroupId") != profile.PartnersGroupId)
            {
                continue;
            }

            string name = GuestDb.Text(reader, "Company");
            if (text.Length > 0 && !name.ToLowerInvariant().Contains(text))
            {
                continue;
            }

            found.Add(new WaiterPartner { Id = GuestDb.Long(reader, "ID"), Name = name });
        }

        return found;
    }

    // --- the bill on a table -------------------------------------------------------------------

    /// <summary>
    ///     The bills on the tables, every one whole - lines, totals and who put them in.
    ///     <paramref name="mineOnly" /> keeps just your own table bills; otherwise they all come back
    ///     at once so you can see every table of the shift.
    /// </summary>
    public static List<WaiterOrder> Orders(long userId, bool mineOnly) => OrdersAndTables(userId, mineOnly).Orders;

    /// <summary>Both the order boards and a compact table summary for everyone's table picker.</summary>
    public static WaiterOrdersResult OrdersAndTables(long userId, WaiterOrderingMode mode) =>
        OrdersAndTables(userId, mode != WaiterOrderingMode.Combined);

    /// <summary>Both the bills and the tables summary, in one catalogue walk.</summary>
    public static WaiterOrdersResult OrdersAndTables(long userId, bool mineOnly)
    {
        // Builds the order views and the table summary in one pass over the open bills.
        var result = new WaiterOrdersResult();
        // Keyed by table id; only tables with at least one non-zero line get an entry.
        var byTable = new Dictionary<long, WaiterTableState>();

        using var open = RestaurantOrder.Get();
        foreach (var order in open)
        {
            // Snapshot drops zero-quantity lines, so a bill that is emptied out vanishes from both
            // the list and the summary.
            var view = Snapshot(order);
            if (view.Lines.Count == 0)
            {
                continue;
            }

            if (!byTable.TryGetValue(view.TableId, out var table))
            {
                table = byTable[view.TableId] = new WaiterTableState { TableId = view.TableId };
            }

            // The table total is rounded after each bill is added.
            table.Total = Math.Round(table.Total + view.Total, 2);
            table.Lines += view.Lines.Count;
            table.Ready |= view.Lines.Any(l => l.State == "ready");
            // Ownership is per bill, so a shared table ends up with both flags set.
            if (view.UserId == userId)
            {
                table.Mine = true;
            }
            else
            {
                table.Others = true;
            }

            // The summary always counts every bill; mineOnly filters only the returned order list.
            if (!mineOnly || view.UserId == userId)
            {
                result.Orders.Add(view);
            }
        }

        // Tables in natural order, then partners by name.
        result.Orders = [.. result.Orders.OrderBy(o => o.TableName, NaturalComparer.Instance).ThenBy(o => o.PartnerName)];
        result.Tables = [.. byTable.Values];
        // A fresh config read, so every poll carries the current sold-out list.
        result.SoldOut = SoldOutItems();
        return result;
    }

    private static WaiterOrder Snapshot(RestaurantOrder order)
    {
        // Copies the bill's table, partner and owner; a missing name becomes an empty string.
        var view = new WaiterOrder
        {
            TableId = order.LocationId,
            TableName = order.Location ?? string.Empty,
            PartnerId = order.PartnerId,
            PartnerName = order.PartnerName ?? string.Empty,
            UserId = order.UserId,
            UserName = order.UserName ?? string.Empty,
        };

        foreach (var detail in order.Details)
        {
            // Zero-quantity lines are left out of the view.
            if (Number.IsZero(detail.Quantity))
            {
                continue;
            }

            // The stored note is split into modifiers and free text, then rejoined. Example:
            // modifiers "no ice" and "lemon" with the note "quick" read "no ice, lemon, quick".
            var split = KdsNote.Parse(detail.Note);
            // Price is the VAT-inclusive unit price rounded to two decimals; State is "ready" only
            // when the lot equals ReadyLot; ParentId is the parent detail id for combo children
            // and 0 for other lines.
            view.Lines.Add(new WaiterLine
            {
                Id = detail.DetailId,
                ItemId = detail.ItemId,
                Name = detail.ItemName ?? string.Empty,
                Quantity = detail.Quantity,
                Price = Math.Round(detail.PriceOutPlusVAT, 2),
                Note = string.Join(", ", split.Modifiers.Concat(split.Note.Length > 0 ? [split.Note] : Array.Empty<string>())),
                State = detail.Lot == ReadyLot ? "ready" : "sent",
                ParentId = detail.IsComboChild ? detail.ParentDetailId : 0,
            });
        }

        return view;
    }

    // --- saving --------------------------------------------------------------------------------

    public static WaiterSaveResult Save(
        long userId,
        WaiterSaveRequest request,
        bool kitchenTicket,
        WaiterOrderingMode mode = WaiterOrderingMode.Individual)
    {
        // A real send: lines are committed and the request id is remembered.
        return Save(userId, request, kitchenTicket, mode, preview: false);
    }

    public static WaiterSaveResult Quote(long userId, WaiterSaveRequest request, WaiterOrderingMode mode)
    {
        // A preview: the same checks and pricing run, but nothing is committed, printed or
        // remembered.
        return Save(userId, request, kitchenTicket: false, mode, preview: true);
    }

    private static WaiterSaveResult Save(
        long userId,
        WaiterSaveRequest request,
        bool kitchenTicket,
        WaiterOrderingMode mode,
        bool preview)
    {
        // A quote may arrive without lines. It is then priced on the table's existing bill,
        // because no new lines are added and none count as missing.
        if (request != null && preview && request.Lines == null)
        {
            request.Lines = [];
        }

        // A send needs a table and at least one line; a quote only needs a table.
        if (request == null || request.TableId <= 0 || request.Lines == null || (request.Lines.Count == 0 && !preview))
        {
            throw new WaiterException(Translator.GetString("There is nothing to send."));
        }

        if (request.Lines.Count > MaxLines)
        {
            throw new WaiterException(string.Format(Translator.GetString("An order can have up to {0} lines."), MaxLines));
        }

        lock (saving)
        {
            var now = DateTime.UtcNow;
            // Old request ids are pruned before the replay check, so a resend after 15 minutes is
            // saved again.
            Forget(now.AddMinutes(-15));

            // A send that timed out on the client is repeated verbatim; the second repeat is an echo.
            if (!preview && !string.IsNullOrEmpty(request.RequestId) && recent.TryGetValue(request.RequestId, out var done))
            {
                // The replay returns only the stored order view; Totals, Quote and Print stay
                // null.
                return new WaiterSaveResult { Order = done.Order };
            }

            // The table and the customer must exist in the caches; otherwise the save is rejected
            // before any bill is read.
            var table = Location.Cache.GetById(request.TableId) ?? throw new WaiterException(Translator.GetString("The table does not exist."));
            var partner = Partner.Cache.GetById(request.PartnerId) ?? throw new WaiterException(Translator.GetString("The customer does not exist."));
            var profile = WaiterProfile.Load();
            var tenantModifiers = RestaurantModifiers.Load();
            string waiterName = UserName(userId);
            var result = new WaiterSaveResult();

            // Re-attach to the table's open bill when there is one, otherwise open a fresh slip. Which
            // bill counts depends on the ordering setting: only your own when waiters are separate,
            // whoever's when the whole shift shares the table.
            var open = new List<RestaurantOrder>();
            // Only bills with a non-zero line count as open, so an emptied bill neither blocks the
            // table nor gets reused.
            using (var orders = RestaurantOrder.Get(locationId: request.TableId))
            {
                foreach (var candidate in orders)
                {
                    if (candidate.Details.Any(d => !Number.IsZero(d.Quantity)))
                    {
                        open.Add(candidate);
                    }
                }
            }

            // In Limited mode a waiter can't open a second bill over a colleague's. The check sits
            // here rather than in the UI, so it holds for every client equally.
            long ownerId = userId;
            // In Limited mode a bill on this table owned by anyone else rejects the save, whatever
            // its customer.
            if (mode == WaiterOrderingMode.Limited && open.Any(o => o.UserId != userId))
            {
                throw new WaiterException(Translator.GetString("The table is taken by another waiter."));
            }

            // Everyone waits on one slip - attach to whoever started it.
            if (mode == WaiterOrderingMode.Combined && open.Count > 0)
            {
                // The earliest bill by TimeStamp decides the owner; in Individual mode the owner
                // stays the caller.
                ownerId = open.OrderBy(o => o.TimeStamp).First().UserId;
            }

            // A bill is reused only when both its customer and its owner match. Example: a second
            // customer at the same table gets a new bill of its own.
            var order = open.FirstOrDefault(o => o.PartnerId == request.PartnerId && o.UserId == ownerId);
            string ownerName = ownerId == userId ? waiterName : UserName(ownerId);
            if (order == null)
            {
                // A new bill copies the customer and table details and exists only in memory until
                // CommitChanges.
                order = new RestaurantOrder
                {
                    PartnerId = partner.Id,
                    PartnerCode = partner.Code,
                    PartnerName = partner.Name,
                    PartnerName2 = partner.Name2,
                    TimeStamp = BusinessDomain.Now,
                    LocationId = table.Id,
                    Location = table.Name,
                    UserId = ownerId,
                    UserName = ownerName,
                };
                order.SetVATExempt(false);
            }

            // Each waiter rings under their own name even on a shared slip. Reset per save, so a slip
            // that changed hands is correct from the next send on.
            order.LoggedUserId = userId;
            order.LoggedUserName = waiterName;

            // The price group depends on the customer and the profile's price location, so
            // changing the customer changes line prices.
            var priceGroup = Operation.GetPriceGroup(partner.Id, profile.PriceLocationId);
            // Read fresh from the config, so an item marked sold out a moment ago is refused here
            // even while SoldOutList still holds an older copy.
            var soldOutIds = new HashSet<long>(SoldOutItems());

            // The tenant's price rules, loaded once for all lines.
            var priceRules = LoadPriceRules();
            // Falls back to retail prices when the profile's price location is not in the cache.
            var priceLocationGroup = Location.Cache.GetById(profile.PriceLocationId)?.PriceGroup ?? PriceGroup.RetailPrice;
            // Counts the lines actually built, so a request made up only of unknown items can be
            // told apart.
            int added = 0;

            foreach (var input in request.Lines)
            {
                // Null inputs and unknown item ids are collected in Missing instead of failing the
                // save.
                var item = input == null ? null : Item.Cache.GetById(input.ItemId);
                if (item == null)
                {
                    result.Missing.Add(input?.ItemId.ToString() ?? string.Empty);
                    continue;
                }

                // One sold-out item aborts the whole request; the throw comes before
                // CommitChanges, so nothing from this request is stored.
                if (soldOutIds.Contains(item.Id))
                {
                    throw new WaiterException(string.Format(Translator.GetString("{0} is sold out."), item.Name));
                }

                double quantity = input.Quantity;
                // NaN, zero, negative and values above 99 are refused; fractions such as 0.5 pass.
                if (double.IsNaN(quantity) || quantity <= 0 || quantity > MaxQuantity)
                {
                    throw new WaiterException(string.Format(Translator.GetString("The quantity of {0} is not valid."), item.Name));
                }

                // A combo is built as a parent line with its component lines.
                var combo = ComboDefinition.Cache.Get(item.Id);
                // ComboDefinition.Cache returns a definition only for combo items; every other
                // item takes the plain-line path below.
                if (combo != null)
                {
                    // Missing option ids are treated as an empty selection, which Validate then
                    // judges.
                    var selection = ComboSelection.FromOptionIds(item.Id, input.ComboOptions ?? []);
                    // The selection is checked against the definition and the sold-out ids, and
                    // the reason text reaches the client.
                    if (!ComboService.Validate(combo, selection, soldOutIds, out var reason))
                    {
                        throw new WaiterException(reason);
                    }

                    // Never merged: every push carries its own options, so two of them are two bundles.
                    var parentDetail = ComboService.Build(
                        order,
                        item,
                        combo,
                        selection,
                        priceGroup,
                        (int)table.Id,
                        quantity,
                        NoteOf(input, item, tenantModifiers),
                        -1);

                    // The components get the parent's timestamp, so the bundle carries one sent
                    // time.
                    parentDetail.TimeStamp = BusinessDomain.Now;
                    foreach (var child in ComboService.Children(order.Details, parentDetail))
                    {
                        child.TimeStamp = parentDetail.TimeStamp;
                    }

                    // The rules are applied to the parent line only.
                    if (priceRules.Count > 0)
                    {
                        parentDetail.ApplyPriceRules(priceRules, order, partner.PriceGroup, priceLocationGroup);
                    }

                    added++;
                    // Skips the plain-line path; the combo has already been added to the bill.
                    continue;
                }

                // Each plain input line becomes a new detail on the bill.
                var detail = order.AddNewDetail();
                detail.LocationId = (int)table.Id;
                detail.Item = item;
                detail.ItemId = item.Id;
                detail.ItemName = item.Name;
                detail.ItemGroupId = item.GroupId;
                detail.Quantity = quantity;
                detail.Note = NoteOf(input, item, tenantModifiers);
                detail.VatGroup = item.GetVATGroup();
                detail.SetVATExempt(false);

                // The cost and list price are set, then VAT, price and total are evaluated in that
                // order, before any price rules adjust the line.
                detail.PriceIn = detail.GetItemPriceIn(item);
                detail.PriceOut = item.GetPriceGroupPrice(priceGroup);
                detail.VATEvaluate();
                detail.PriceOutEvaluate();
                detail.TotalEvaluate();
                // Every new line is stamped with the time it was sent.
                detail.TimeStamp = BusinessDomain.Now;
                if (priceRules.Count > 0)
                {
                    detail.ApplyPriceRules(priceRules, order, partner.PriceGroup, priceLocationGroup);
                }

                added++;
            }

            // All lines missing is an error; a quote with no lines skips this check.
            if (added == 0 && request.Lines.Count > 0)
            {
                throw new WaiterException(Translator.GetString("None of the items exists any more."));
            }

            if (preview)
            {
                // The total a send would produce, before it is shown to the guest. Nothing is saved.
                var pending = order.Details.Where(d => d.DetailId < 0 && !Number.IsZero(d.Quantity)).ToList();
                // Quote lines list only the unsaved details (DetailId below zero) with a quantity;
                // each parent line carries its combo children.
                result.Quote = [];
                // Components are folded into their parent's line instead of being listed on their
                // own.
                foreach (var detail in pending.Where(d => !d.IsComboChild))
                {
                    // Children are looked up among the pending details only.
                    var children = ComboService.Children(pending, detail).ToList();
                    // The children's totals are spread over the parent's quantity. Example: a
                    // parent at 8.00 with quantity 2, whose children total 3.00 + 1.00, gives 8.00
                    // + 4.00 / 2 = 10.00 per bundle.
                    result.Quote.Add(new WaiterQuoteLine
                    {
                        ItemId = detail.ItemId,
                        Name = detail.ItemName ?? string.Empty,
                        Quantity = detail.Quantity,
                        // Parent line plus its children, per unit, including VAT: what a bundle of these costs.
                        Price = Math.Round(detail.PriceOutPlusVAT + children.Sum(c => c.PriceOutPlusVAT * c.Quantity) / detail.Quantity, 2),
                        Promo = detail.PromotionForDetailHashCode != 0,
                        Components = children.Select(c => c.ItemName ?? string.Empty).ToList(),
                    });
                }

                // TotalsOf works on the whole order object, while the quote lines above cover only
                // the pending details.
                result.Totals = TotalsOf(order);
                // Returns before CommitChanges, so nothing from a quote is stored or remembered.
                return result;
            }

            // The kitchen ticket is prepared from the order before it is committed.
            if (kitchenTicket)
            {
                // The customer-side and kitchen-side sales come from separate CreateSale and
                // CreateDeltaSale calls on the uncommitted order.
                var options = new FinalizeOperationOptions
                {
                    Sale = order.CreateSale(preview: true),
                    DeltaSale = order.CreateDeltaSale(countAllForPrint: false),
                    RestaurantOrder = order,
                    KitchenSale = order.CreateSale(preview: true),
                    KitchenDeltaSale = order.CreateDeltaSale(countAllForPrint: false),
                    KitchenTitle = Translator.GetString("KITCHEN ORDER"),
                    Action = FinalizeAction.PrintKitchen,
                };
                // Each sale is stamped with the waiter who sent; a null sale is skipped.
                foreach (var sale in new[] { options.Sale, options.DeltaSale, options.KitchenSale, options.KitchenDeltaSale })
                {
                    if (sale is not null)
                    {
                        sale.LoggedUserId = userId;
                        sale.LoggedUserName = waiterName;
                    }
                }

                result.Print = options;
            }

            // The in-memory bill with its new lines is written here; every earlier throw leaves
            // the stored bill as it was.
            order.CommitChanges();
            ApplicationLogEntry.AddNew(
                string.Format(Translator.GetString("Restaurant order {0} | {1} | {2} was saved."), order.Location, order.PartnerName, order.UserName));

            // The view is rebuilt after the commit so it shows the saved line ids.
            result.Order = Snapshot(order);
            // Only a committed save is remembered, so a request that failed can be retried with
            // the same id.
            if (!string.IsNullOrEmpty(request.RequestId))
            {
                recent[request.RequestId] = new Done { At = DateTime.UtcNow, Order = result.Order };
            }

            return result;
        }
    }

    // --- receipt and fiscal rounding -----------------------------------------------------------

    /// <summary>
    ///     The print options for the customer receipt of a customer's bill on a table, with the
    ///     service charge and the rounding applied, so the slip reads what the till will charge.
    /// </summary>
    public static FinalizeOperationOptions PrintReceiptOptions(long userId, long tableId, long partnerId)
    {
        var profile = WaiterProfile.Load();

        // Of this customer's open bills at the table - their own when there are several waiters.
        RestaurantOrder? live = null;
        // Keeps the first bill found, then any bill owned by the caller replaces it, so the
        // caller's last bill wins. Example: for bills A (user 5), B (user 7) and C (user 7),
        // caller 7 gets C and caller 9 gets A.
        using (var orders = RestaurantOrder.Get(locationId: tableId, partnerId: partnerId))
        {
            foreach (var order in orders)
            {
                if (live == null || order.UserId == userId)
                {
                    live = order;
                }
            }
        }

        // Counts every detail, zero-quantity ones included.
        if (live == null || live.Details.Count == 0)
        {
            throw new WaiterException(Translator.GetString("There is no order to print."));
        }

        var view = live;
        // A separate order is filled from the live one and gets its combined lines and its Id; it
        // is only used to build the sale and is not committed here.
        if (profile.CombineLinesOnFinish)
        {
            view = new RestaurantOrder();
            view.Populate(live);
            foreach (var detail in live.GetCombinedDetails(combine: false, includeZeroQuantity: false, ignoreSign: true)) view.Details.Add(detail);
            view.Id = live.Id;
        }

        // Built from the combined view when combining is on, otherwise from the live bill.
        var sale = view.CreateSale();

        // The table goes in front of the note, cut to the note's length.
        string noteText = view.Location + (sale.Note != null && sale.Note.Length > 0 ? ", " + sale.Note : string.Empty);
        // Capped at 255 characters. Example: table "T5" with the note "gluten" gives "T5, gluten".
        sale.Note = noteText[..Math.Min(noteText.Length, 255)];
        // Service is added before rounding, so the rounding covers the service charge as well.
        ApplyServiceAndRounding(sale);

        // The fiscal device sells at the till's own price.
        sale.LocationId = profile.PriceLocationId;
        // The receipt is stamped with the printing waiter, not the bill's owner.
        sale.LoggedUserId = userId;
        sale.LoggedUserName = UserName(userId);
        return new FinalizeOperationOptions { Sale = sale, CustomerOrderTitle = ReceiptTitleType.CustomerOrder, Action = FinalizeAction.PrintCustomerOrder };
    }

    /// <summary>Service charge then the fiscal difference row, in the order the till applies them.</summary>
    private static WaiterTotals ApplyServiceAndRounding(Sale sale)
    {
        // Captured before any change, so the service and rounding amounts are differences between
        // three snapshots of the same sale.
        double subtotal = sale.TotalPlusVAT;

        // A misconfigured rule must not stop the waiter printing a (too small) bill, but it must not
        // be swallowed silently either - so it reaches the application log.
        try
        {
            // Only OperationCanceledException is logged and passed over; any other exception
            // propagates to the caller.
            PriceRule.TryAddServiceCharge(sale);
        }
        catch (OperationCanceledException ex)
        {
            ErrorHandling.LogException(ex, ErrorSeverity.Error);
        }

        double withService = sale.TotalPlusVAT;
        RoundTotal(sale);
        double total = sale.TotalPlusVAT;
        // Example: a subtotal of 20.00, 22.40 after service and 23.00 after rounding gives Service
        // 2.40, Rounding 0.60 and Total 23.00.
        return new WaiterTotals
        {
            Subtotal = Math.Round(subtotal, 2),
            Service = Math.Round(withService - subtotal, 2),
            Rounding = Math.Round(total - withService, 2),
            Total = Math.Round(total, 2),
        };
    }

    /// <summary>
    /// A bill without any non-zero line gets all-zero totals and no sale is created.
    /// </summary>
    private static WaiterTotals TotalsOf(RestaurantOrder order)
    {
        // No services and no fiscal row on a bill with nothing to bill for.
        return order.Details.Any(d => !Number.IsZero(d.Quantity))
            ? ApplyServiceAndRounding(order.CreateSale())
            : new WaiterTotals();
    }

    /// <summary>
    ///     When the currency precision is -12 and the total needs rounding up, the difference is
    ///     carried by a single unit of the last line.
    /// </summary>
    private static void RoundTotal(Sale sale)
    {
        // Does nothing unless the configured precision is exactly -12 and the sale has lines.
        if (BusinessDomain.AppConfiguration.CurrencyPrecision != -12 || sale.Details.Count == 0)
        {
            return;
        }

        // Only a positive difference is applied; a total that would round down is left as it is.
        double difference = Number.Round(sale.TotalPlusVAT, -10) - sale.TotalPlusVAT;
        if (difference <= 0)
        {
            return;
        }

        // The last line takes the difference. With more than one unit, one unit is split off as a
        // clone so only that unit changes. Example: the last line is 3 × 2.00 and the difference
        // is 0.30, so it becomes 2 × 2.00 plus 1 × 2.30.
        var last = sale.Details[^1];
        if (last.Quantity > 1)
        {
            last.Quantity -= 1;
            sale.Details.Add((SaleDetail)last.Clone());
            sale.Details[^1].Quantity = 1;
        }

        // A line with one unit or less gets the difference straight onto its price.
        sale.Details[^1].PriceOut += difference;
    }

    // --- internals -----------------------------------------------------------------------------

    /// <summary>The tenant's enabled price rules; none when they cannot be read.</summary>
    private static List<PriceRule> LoadPriceRules()
    {
        // Only enabled rules; a read failure of the listed kinds yields no rules, so new lines
        // keep their list prices.
        try
        {
            return [.. PriceRule.GetAll().Where(r => r.Enabled)];
        }
        catch (Exception ex) when (ex is DataException or InvalidOperationException or NullReferenceException)
        {
            return [];
        }
    }

    /// <summary>
    ///     The slip line a guest's web order would get - the modifiers among the tenant's own
    ///     allow-list, then the kitchen note.
    /// </summary>
    private static string NoteOf(WaiterLineInput input, Item item, List<RestaurantModifier> tenant)
    {
        // The group code is read from the database for each line.
        string groupCode = ItemGroupCode(item.GroupId);
        // Allowed names are the tenant modifiers that apply to this item's group code, compared
        // ordinally and case-sensitively.
        var allowed = new HashSet<string>(
            tenant.Where(m => RestaurantModifiers.Applies(m, groupCode)).Select(m => m.Name),
            StringComparer.Ordinal);
        // Modifiers off the allow-list are dropped silently and the rest keep the client's order;
        // a null entry is compared as an empty name.
        return RestaurantNote.Compose(
            (input.Modifiers ?? []).Where(m => allowed.Contains(m ?? string.Empty)),
            RestaurantNote.Clean(input.Note, MaxNoteLength));
    }

    private static string ItemGroupCode(long groupId)
    {
        try
        {
            // The id is made positive before the lookup; a missing group or a read failure gives
            // an empty code.
            using var reader = Db.ExecuteReader("SELECT COALESCE(Code, '') AS Code FROM goodsgroups WHERE ID = @id", new DbParam("id", Math.Abs(groupId)));
            if (reader.Read())
            {
                return GuestDb.Text(reader, "Code");
            }
        }
        catch (Exception ex) when (ex is DataException or InvalidOperationException)
        {
        }

        return string.Empty;
    }

    private static void Forget(DateTime olderThan)
    {
        // A ConcurrentDictionary may be enumerated while entries are removed, so pruning needs no
        // copy.
        foreach (var entry in recent)
        {
            if (entry.Value.At < olderThan)
            {
                recent.TryRemove(entry.Key, out _);
            }
        }
    }

    /// <summary>
    ///     The existing slip id for the customer, table and waiter, or a fresh one when there is none.
    /// </summary>
    private static string OrderIdFor(long partnerId, long locationId, long operatorId)
    {
        // The existing bill id for this customer, table and waiter is reused so moved rows join
        // that bill; otherwise a new id is generated.
        string? id = Db.GetFirstRestaurantOrderId((int)partnerId, (int)locationId, (int)operatorId);
        return string.IsNullOrWhiteSpace(id) ? Db.GenerateNewRestaurantOrderId() : id;
    }

    /// <summary>
    ///     Whether another waiter has open lines on this table (OperType 33 rows, Acct &lt;= 0).
    /// </summary>
    private static bool HasOthers(long tableId, long userId) =>
        Db.ExecuteScalar<long>(
            "SELECT COUNT(*) FROM operationstemp WHERE OperType = 33 AND Acct <= 0 AND Qtty <> 0 AND ObjectID = @table AND OperatorID <> @user",
            new DbParam("table", tableId),
            new DbParam("user", userId)) > 0;

    /// <summary>Ids of draft rows in a target bill, captured before a move becomes visible.</summary>
    private static List<long> AccountRowIds(long tableId, long partnerId, long operatorId)
    {
        // Move uses two calls of this, before and after an insert, and takes the difference to
        // find the new row's id.
        var ids = new List<long>();
        using var reader = Db.ExecuteReader(
            "SELECT ID FROM operationstemp WHERE OperType = 33 AND Acct <= 0 AND ObjectID = @table " +
            "AND PartnerID = @partner AND OperatorID = @operator",
            new DbParam("table", tableId),
            new DbParam("partner", partnerId),
            new DbParam("operator", operatorId));
        while (reader.Read())
        {
            ids.Add(Convert.ToInt64(reader.GetValue(0)));
        }

        return ids;
    }

    /// <summary>
    ///     Moves lines to another table, customer or waiter, and re-prices them when the price group
    ///     changes. A menu moves whole, so its components are never left alone on the source table.
    /// </summary>
    public static void Transfer(long userId, WaiterTransferRequest request, WaiterOrderingMode mode)
    {
        // At least one line is required before any lookup is made.
        if (request == null || request.TableId <= 0 || request.Lines == null || request.Lines.Count == 0)
        {
            throw new WaiterException(Translator.GetString("Choose the lines to move."));
        }

        // A zero target table or customer means the source one.
        long toTableId = request.ToTableId > 0 ? request.ToTableId : request.TableId;
        long toPartnerId = request.ToPartnerId > 0 ? request.ToPartnerId : request.FromPartnerId;
        var from = Location.Cache.GetById(request.TableId);
        var to = Location.Cache.GetById(toTableId);
        var toPartner = Partner.Cache.GetById(toPartnerId);

        if (from == null || to == null)
        {
            throw new WaiterException(Translator.GetString("The table does not exist."));
        }

        if (toPartner == null)
        {
            throw new WaiterException(Translator.GetString("The customer does not exist."));
        }

        // With a waiter target, the same table and customer are allowed, which hands the lines
        // over; without one, the destination must differ.
        if (request.ToUserId > 0)
        {
            var recipient = User.Cache.GetById(request.ToUserId);
            if (recipient == null || recipient.Deleted)
            {
                throw new WaiterException(Translator.GetString("The waiter does not exist."));
            }
        }
        else if (toTableId == request.TableId && toPartnerId == request.FromPartnerId)
        {
            throw new WaiterException(Translator.GetString("Choose another table or customer."));
        }

        lock (saving)
        {
            // In Limited mode the caller cannot hand lines to another waiter, nor move them onto
            // another table that has someone else's open lines.
            if (mode == WaiterOrderingMode.Limited &&
                (((request.ToUserId > 0 && request.ToUserId != userId) ||
                  (toTableId != request.TableId && HasOthers(toTableId, userId)))))
            {
                throw new WaiterException(Translator.GetString("The table is taken by another waiter."));
            }

            var profile = WaiterProfile.Load();
            // Both price groups are worked out up front so the moved lines can be re-priced after
            // the transaction.
            var sourcePriceGroup = Operation.GetPriceGroup(request.FromPartnerId, profile.PriceLocationId);
            var targetPriceGroup = Operation.GetPriceGroup(toPartnerId, profile.PriceLocationId);
            var movedIds = new List<long>();
            bool sameDestination = false;
            // Collects each waiter that received lines, so their bills can be re-priced.
            var targetUserIds = new HashSet<long>();

            // Complete is reached only when no line throws, so the row changes are completed
            // together or not at all.
            using (var transaction = new DbTransaction(Db))
            {
                foreach (var requestedLine in request.Lines.GroupBy(l => l.LineId).Select(g => g.First()))
                {
                    long lineUserId = 0;
                    double available = 0;
                    bool found = false;
                    long parentDetailId = 0;
                    // The line must be an open row (OperType 33, Acct ≤ 0) on the source table and
                    // customer; otherwise it is skipped silently.
                    using (var reader = Db.ExecuteReader(
                               "SELECT OperatorID, Qtty, ParentDetailID FROM operationstemp WHERE ID = @id AND OperType = 33 AND Acct <= 0 " +
                               "AND ObjectID = @table AND PartnerID = @partner",
                               new DbParam("id", requestedLine.LineId),
                               new DbParam("table", request.TableId),
                               new DbParam("partner", request.FromPartnerId)))
                    {
                        if (reader.Read())
                        {
                            found = true;
                            lineUserId = Convert.ToInt64(reader.GetValue(0));
                            available = Convert.ToDouble(reader.GetValue(1));
                            parentDetailId = Convert.ToInt64(reader.GetValue(2));
                        }
                    }

                    // Zero-quantity rows and combo components are skipped; components only move
                    // with their parent.
                    if (!found || Number.IsZero(available) || parentDetailId > 0)
                    {
                        continue;
                    }

                    // One pass per distinct line id. The menu's component rows are read before anything moves.
                    var movedChildIds = new List<long>();
                    // The components are read before the update below changes their table and
                    // customer.
                    using (var reader = Db.ExecuteReader(
                               "SELECT ID FROM operationstemp WHERE ParentDetailID = @id",
                               new DbParam("id", requestedLine.LineId)))
                    {
                        while (reader.Read())
                        {
                            movedChildIds.Add(Convert.ToInt64(reader.GetValue(0)));
                        }
                    }

                    // Outside Combined mode only the caller's own lines may move, and one foreign
                    // line aborts the whole move.
                    if (mode != WaiterOrderingMode.Combined && lineUserId != userId)
                    {
                        throw new WaiterException(Translator.GetString("The table is taken by another waiter."));
                    }

                    double quantity = requestedLine.Quantity;
                    // Zero passes here and means the whole line, as does any quantity at or above
                    // what is on the row.
                    if (double.IsNaN(quantity) || quantity < 0 || quantity > MaxQuantity)
                    {
                        throw new WaiterException(Translator.GetString("The quantity is not valid."));
                    }

                    long targetUserId = request.ToUserId > 0 ? request.ToUserId : lineUserId;
                    // A line already at the target table, customer and waiter is not touched; this
                    // only affects the error message below.
                    if (toTableId == request.TableId && toPartnerId == request.FromPartnerId && targetUserId == lineUserId)
                    {
                        sameDestination = true;
                        continue;
                    }

                    // Captured per requested line, so the diff below finds only this line's new
                    // row even when earlier lines went to the same bill.
                    var before = new HashSet<long>(AccountRowIds(toTableId, toPartnerId, targetUserId));
                    string orderId = OrderIdFor(toPartnerId, toTableId, targetUserId);

                    // Partial moves must split a row: editing the row in place would silently send a
                    // portion of an already-ordered line to another table and customer.
                    if (Number.IsZero(quantity) || quantity >= available - 0.000000001)
                    {
                        // The parent and its components are moved together through ParentDetailID.
                        // Example: with 3 on the row, a request for 3, for 0 or for 2.9999999999
                        // moves the whole line.
                        Db.ExecuteNonQuery(
                            "UPDATE operationstemp SET ObjectID = @table, PartnerID = @to, OperatorID = @target, " +
                            "OrderId = @orderId WHERE ID = @id OR ParentDetailID = @id",
                            new DbParam("table", toTableId),
                            new DbParam("to", toPartnerId),
                            new DbParam("target", targetUserId),
                            new DbParam("orderId", orderId),
                            new DbParam("id", requestedLine.LineId));
                        movedIds.Add(requestedLine.LineId);
                        movedIds.AddRange(movedChildIds);
                    }
                    else
                    {
                        // Splitting a combo parent would separate it from its components, so a
                        // partial move of a menu is refused.
                        if (movedChildIds.Count > 0)
                        {
                            throw new WaiterException(Translator.GetString("A menu is moved whole: choose all of its quantity."));
                        }

                        // The source row keeps the remainder. Example: 3 on the row and 1 moved
                        // leaves 2 here and 1 on a new row.
                        Db.ExecuteNonQuery(
                            "UPDATE operationstemp SET Qtty = Qtty - @q WHERE ID = @id",
                            new DbParam("q", quantity),
                            new DbParam("id", requestedLine.LineId));
                        // The new row copies the source row's fields but takes the target table,
                        // customer, waiter, quantity and bill id, and ParentDetailID and
                        // ComboOptionID are set to 0.
                        Db.ExecuteNonQuery(
                            "INSERT INTO operationstemp (OperType, Acct, GoodID, PartnerID, ObjectID, OperatorID, Qtty, Sign, PriceIn, PriceOut, " +
                            "VATIn, VATOut, Discount, CurrencyID, CurrencyRate, Date, Lot, LotID, Note, SrcDocID, UserID, UserRealTime, CheckPriceRules, OrderId, " +
                            "UnitItemID, UnitRatio, ParentDetailID, ComboOptionID) " +
                            "SELECT OperType, Acct, GoodID, @to, @table, @target, @q, Sign, PriceIn, PriceOut, VATIn, VATOut, Discount, CurrencyID, " +
                            "CurrencyRate, Date, Lot, LotID, Note, SrcDocID, UserID, UserRealTime, CheckPriceRules, @orderId, UnitItemID, UnitRatio, " +
                            "0, 0 " +
                            "FROM operationstemp WHERE ID = @id",
                            new DbParam("to", toPartnerId),
                            new DbParam("table", toTableId),
                            new DbParam("target", targetUserId),
                            new DbParam("q", quantity),
                            new DbParam("orderId", orderId),
                            new DbParam("id", requestedLine.LineId));
                        // The new row's id is recovered by diffing the target bill's row ids
                        // against the earlier snapshot.
                        movedIds.AddRange(AccountRowIds(toTableId, toPartnerId, targetUserId).Where(id => !before.Contains(id)));
                    }

                    targetUserIds.Add(targetUserId);
                }

                // When nothing moved, the message says whether every line was already at its
                // destination.
                if (movedIds.Count == 0)
                {
                    throw new WaiterException(Translator.GetString(sameDestination ? "Choose another table or customer." : "Choose the lines to move."));
                }

                transaction.Complete();
            }

            // Re-pricing runs only between different price groups and after the transaction; each
            // target bill is committed on its own, and only the moved detail ids are updated.
            if (sourcePriceGroup != targetPriceGroup)
            {
                // The moved lines take the prices of the target customer's price group.
                foreach (long targetUserId in targetUserIds)
                {
                    using var orders = RestaurantOrder.Get(toTableId, toPartnerId, targetUserId);
                    foreach (var order in orders)
                    {
                        var details = order.Details.Where(d => movedIds.Contains(d.DetailId)).ToList();
                        if (details.Count == 0)
                        {
                            continue;
                        }

                        foreach (var detail in details)
                        {
                            detail.UpdatePrices(sourcePriceGroup, targetPriceGroup);
                        }

                        order.CommitChanges();
                    }
                }
            }

            // The source customer's name comes from the cache and may be null if that customer is
            // gone.
            ApplicationLogEntry.AddNew(
                string.Format(Translator.GetString("Restaurant order {0} | {1} was moved to {2} | {3}."), from.Name, Partner.Cache.GetById(request.FromPartnerId)?.Name, to.Name, toPartner.Name));
        }
    }

    // --- waiters - the "call the waiter" targets -----------------------------------------------

    /// <summary>
    ///     The users who may be called, as decided by <paramref name="canWait" />, by name.
    /// </summary>
    public static List<WaiterUser> Waiters(Func<long, bool> canWait) =>
        [.. User.GetAll()
            .Where(u => !u.Deleted && u.Id > 0 && canWait.Invoke(u.Id))
            .OrderBy(u => u.Name)
            .Select(u => new WaiterUser { Id = u.Id, Name = u.Name })];

    // --- 86 list -------------------------------------------------------------------------------

    public static List<long> SoldOutItems()
    {
        // A fresh config read on every call; a missing row, an empty blob, or a JSON, data or
        // invalid-operation error all give an empty list.
        try
        {
            var found = CustomConfig.Get(SoldOutCategory, SoldOutProfile, string.Empty, string.Empty, null);
            if (found.Count > 0 && found[0].Data is { Length: > 0 } data)
            {
                return System.Text.Json.JsonSerializer.Deserialize<List<long>>(System.Text.Encoding.UTF8.GetString(data)) ?? [];
            }
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or InvalidOperationException or DataException)
        {
        }

        return [];
    }

    /// <summary>
    ///     One document per tenant holds the 86'd items - cheaper than a row per item. Items that no
    ///     longer exist are dropped from it on every change.
    /// </summary>
    public static List<long> SetSoldOut(long itemId, bool soldOut)
    {
        // An unknown item is refused before the lock is taken.
        if (Item.Cache.GetById(itemId) == null)
        {
            throw new WaiterException(Translator.GetString("None of the items exists any more."));
        }

        lock (saving)
        {
            // Read, change and write all happen under the save lock, so two changes at once cannot
            // lose one another; ids of items that no longer exist are dropped.
            var ids = SoldOutItems().Where(id => Item.Cache.GetById(id) != null).ToList();
            // Removing first keeps each id at most once. Example: with [4, 9], marking 9 again
            // gives [4, 9] and clearing 4 gives [9].
            ids.Remove(itemId);
            if (soldOut)
            {
                ids.Add(itemId);
            }

            // The existing row is reused; otherwise a new JSON row is created under the fixed
            // keys.
            var found = CustomConfig.Get(SoldOutCategory, SoldOutProfile, string.Empty, string.Empty, null);
            var config = found.Count > 0 ? found[0] : new CustomConfig
            {
                Category = SoldOutCategory,
                Profile = SoldOutProfile,
                Key = string.Empty,
                SubKey = string.Empty,
                Format = "json",
            };
            config.Data = System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(ids));
            config.CommitChanges();
            // Returns the list as written, which SoldOutList.Set caches directly.
            return ids;
        }
    }

    /// <summary>
    /// Reading the setting may throw before configuration is available; that case counts as prices
    /// without VAT.
    /// </summary>
    private static bool VatIncluded
    {
        get
        {
            try
            {
                return BusinessDomain.AppConfiguration.VATIncluded;
            }
            catch (Exception ex) when (ex is NullReferenceException or InvalidOperationException)
            {
                return false;
            }
        }
    }

    private sealed class Done
    {
        /// <summary>
        /// UTC time of the committed save, compared against the 15-minute cut-off.
        /// </summary>
        public DateTime At;
        public WaiterOrder? Order;
    }

    // Digit runs compare by value, so "Table 10" follows "Table 2".
    private sealed class NaturalComparer : IComparer<string>
    {
        public static readonly NaturalComparer Instance = new();

        /// <summary>
        /// Compares two strings with digit runs taken by numeric value and other characters
        /// compared case-insensitively; null counts as empty.
        /// </summary>
        public int Compare(string? x, string? y)
        {
            x ??= string.Empty;
            y ??= string.Empty;
            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i;
                    int startY = j;
                    while (i < x.Length && char.IsDigit(x[i]))
                    {
                        i++;
                    }

                    while (j < y.Length && char.IsDigit(y[j]))
                    {
                        j++;
                    }

                    // Leading zeros are trimmed, so "T07" and "T7" compare equal on this run.
                    string nx = x[startX..i].TrimStart('0');
                    string ny = y[startY..j].TrimStart('0');
                    // A longer run of significant digits is the larger number. Example: "10" beats
                    // "9".
                    if (nx.Length != ny.Length)
                    {
                        return nx.Length.CompareTo(ny.Length);
                    }

                    int digits = string.CompareOrdinal(nx, ny);
                    if (digits != 0)
                    {
                        return digits;
                    }

                    // Both indexes already point past their digit runs.
                    continue;
                }

                // Letters are compared by their upper-case forms, so "a" and "A" tie.
                int words = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                if (words != 0)
                {
                    return words;
                }

                i++;
                j++;
            }

            // When one string runs out, the one with less text left comes first. Example: "T1"
            // sorts before "T1a".
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
