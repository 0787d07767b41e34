/*
 * Builds the menu a guest orders from. Load picks a price group from partner 1 and the configured
 * stock location, then reads visible groups with LoadGroups and priced goods from that group's
 * column. It converts prices to the gross figure with GrossPrice and narrows the result to the
 * configured groups with Restrict. It then drops groups with no items unless they are ancestors of
 * one, using PruneEmpty, and flags combos and sold-out items. Group nesting is derived purely from
 * codes, three characters per level.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant.Guest;

/// <summary>
/// ParentId 0 marks a root group, or a group whose parent code is missing or hidden.
/// </summary>
public sealed class GuestMenuGroup
{
    public long Id { get; set; }
    public long ParentId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}

public sealed class GuestMenuItem
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public long GroupId { get; set; }
    /// <summary>
    /// The code of the item's group; Restrict matches it against chosen codes by prefix.
    /// </summary>
    public string GroupCode { get; set; } = string.Empty;
    public string MUnit { get; set; } = string.Empty;
    /// <summary>Gross under the present VAT mode — the same figure the board bills.</summary>
    public double Price { get; set; }
    public bool HasImage { get; set; }
    public bool IsCombo { get; set; }
    /// <summary>
    /// Set when the item is on the sold-out list, or when its combo menu reports that it is
    /// unavailable.
    /// </summary>
    public bool SoldOut { get; set; }
}

public sealed class GuestMenu
{
    public List<GuestMenuGroup> Groups { get; set; } = new List<GuestMenuGroup>();
    public List<GuestMenuItem> Items { get; set; } = new List<GuestMenuItem>();
    /// <summary>The restaurant modifiers.</summary>
    public List<RestaurantModifier> Modifiers { get; set; } = new List<RestaurantModifier>();
    /// <summary>Combo menus of the catalog's combo items.</summary>
    public List<Combo.ComboMenuDefinition> Combos { get; set; } = new List<Combo.ComboMenuDefinition>();
    /// <summary>
    /// Set in UTC when Load builds the menu.
    /// </summary>
    public DateTime LoadedAt { get; set; }
    /// <summary>The effective price group.</summary>
    public PriceGroup PriceGroup { get; set; } = PriceGroup.RetailPrice;

    /// <summary>
    /// Linear scan that returns the first item with the id, or null.
    /// </summary>
    public GuestMenuItem Find(long itemId)
    {
        return Items.FirstOrDefault(i => i.Id == itemId);
    }

    /// <summary>
    /// Linear scan over the combo menus by item id; returns null for items that are not combos.
    /// </summary>
    public Combo.ComboMenuDefinition FindCombo(long itemId)
    {
        return Combos.FirstOrDefault(c => c.ItemId == itemId);
    }
}

/// <summary>
/// The catalog a guest orders from: groups, goods, modifiers and combo menus. Everything is
/// already sale-ready — the price column the board bills, the VAT mode ordering applies, the group
/// restriction the settings choose — so the handheld renders and sends it without deciding any of it.
/// </summary>
public static class GuestCatalog
{
    /// <summary>The goods price column of a price group.</summary>
    public static string PriceColumn(PriceGroup group)
    {
        // Returns only fixed column names, which Load concatenates into its SQL. Any group not
        // listed, RetailPrice included, maps to PriceOut2.
        switch (group)
        {
            case PriceGroup.WholesalePrice:
                return "PriceOut1";
            case PriceGroup.PriceGroup1:
                return "PriceOut3";
            case PriceGroup.PriceGroup2:
                return "PriceOut4";
            case PriceGroup.PriceGroup3:
                return "PriceOut5";
            case PriceGroup.PriceGroup4:
                return "PriceOut6";
            case PriceGroup.PriceGroup5:
                return "PriceOut7";
            case PriceGroup.PriceGroup6:
                return "PriceOut8";
            case PriceGroup.PriceGroup7:
                return "PriceOut9";
            case PriceGroup.PriceGroup8:
                return "PriceOut10";
            default:
                return "PriceOut2";
        }
    }

    /// <summary>The price the guest pays: stored prices are nets wherever ordering excludes VAT.</summary>
    public static double GrossPrice(double stored, double vatRate, bool vatIncluded)
    {
        // With VAT excluded, a stored 10.00 at 21% becomes 12.10; with VAT included, the stored
        // price is only rounded and the rate is ignored.
        return vatIncluded ? Math.Round(stored, 2) : Math.Round(stored * (1d + vatRate / 100d), 2);
    }

    /// <summary>
    /// The groups worth navigating: each selling group plus its ancestors. Order follows the caller's list.
    /// </summary>
    public static List<GuestMenuGroup> PruneEmpty(IEnumerable<GuestMenuGroup> groups, IEnumerable<GuestMenuItem> items)
    {
        // Null groups are dropped. For duplicate ids the lookup keeps the first group, but the
        // result can still return every duplicate whose id is kept.
        List<GuestMenuGroup> all = (groups ?? Enumerable.Empty<GuestMenuGroup>()).Where(g => g != null).ToList();
        Dictionary<long, GuestMenuGroup> byId = all.GroupBy(g => g.Id).ToDictionary(g => g.Key, g => g.First());
        HashSet<long> keep = new HashSet<long>();
        foreach (long groupId in (items ?? Enumerable.Empty<GuestMenuItem>()).Select(i => i.GroupId).Distinct())
        {
            long id = groupId;
            int guard = 0;
            // Climbs from each item's group through its parents. The climb stops at a root (id 0),
            // at an unknown id, at a group already kept (its ancestors were added then), or after
            // 33 groups. An item in "001002" with parent "001" keeps both groups.
            while (id != 0 && byId.TryGetValue(id, out GuestMenuGroup group) && keep.Add(group.Id) && guard++ < 32)
            {
                id = group.ParentId;
            }
        }
        return all.Where(g => keep.Contains(g.Id)).ToList();
    }

    /// <summary>
    /// Confines the catalog to the configured groups, including their descendants. An empty selection
    /// changes nothing.
    /// </summary>
    public static void Restrict(GuestMenu menu, IEnumerable<long> groupIds)
    {
        // Ids of zero or below are ignored, so a selection made only of such ids leaves the menu
        // unchanged.
        HashSet<long> chosen = new HashSet<long>((groupIds ?? Enumerable.Empty<long>()).Where(id => id > 0));
        if (menu == null || chosen.Count == 0)
        {
            return;
        }
        // Codes of the chosen groups; groups with an empty code add no prefix, so their
        // descendants match only through their own ids.
        List<string> prefixes = menu.Groups
            .Where(g => chosen.Contains(g.Id) && !string.IsNullOrEmpty(g.Code))
            .Select(g => g.Code).ToList();
        // An item stays when its group is chosen, or when its group code is strictly longer than a
        // chosen code and starts with it. Choosing "001" keeps "001004" and "0010", but not
        // "002001".
        menu.Items = menu.Items.Where(i => chosen.Contains(i.GroupId)
            || prefixes.Any(code => i.GroupCode.Length > code.Length && i.GroupCode.StartsWith(code, StringComparison.Ordinal))).ToList();
        // The groups are pruned to those that still hold items, or are ancestors of groups that
        // do.
        menu.Groups = PruneEmpty(menu.Groups, menu.Items);
    }

    public static List<GuestMenuGroup> LoadGroups()
    {
        List<GuestMenuGroup> all = new List<GuestMenuGroup>();
        // Rows arrive sorted by code, so the returned list is in code order.
        using (IDataReader r = BusinessDomain.DataAccessProvider.ExecuteReader(
            "SELECT ID, COALESCE(Name, '') AS Name, COALESCE(Code, '') AS Code FROM goodsgroups ORDER BY Code",
            Array.Empty<DbParam>()))
        {
            while (r.Read())
            {
                // Hidden groups are never added, so the children of a hidden group find no parent
                // and become roots.
                string name = GuestDb.Text(r, "Name");
                // Groups whose name starts with '-' are hidden.
                if (!name.StartsWith("-", StringComparison.Ordinal))
                {
                    all.Add(new GuestMenuGroup { Id = GuestDb.Long(r, "ID"), Name = name, Code = GuestDb.Text(r, "Code") });
                }
            }
        }
        // A group's parent has the group's code without its last three characters.
        Dictionary<string, long> byCode = all.Where(g => g.Code.Length > 0)
            .GroupBy(g => g.Code, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First().Id, StringComparer.Ordinal);
        foreach (GuestMenuGroup group in all)
        {
            // A code such as "001002" looks up "001"; codes of three characters or fewer are
            // roots. When several groups share a code, the first one read becomes the parent.
            group.ParentId = group.Code.Length > 3 && byCode.TryGetValue(group.Code.Substring(0, group.Code.Length - 3), out long parent)
                ? parent : 0;
        }
        return all;
    }

    public static GuestMenu Load(GuestSettings settings, bool vatIncluded)
    {
        // Both groups start as RetailPrice and stay so when the lookup returns null or throws.
        PriceGroup basePriceGroup = PriceGroup.RetailPrice;
        PriceGroup stationPriceGroup = PriceGroup.RetailPrice;
        try
        {
            Partner cashPartner = Partner.GetById(1L);
            if (cashPartner != null)
            {
                basePriceGroup = cashPartner.PriceGroup;
            }
        }
        catch
        {
            // The retail price group stays.
        }
        try
        {
            // The station group is looked up only when a stock location id above zero is
            // configured.
            Location stock = settings != null && settings.StockLocationId > 0
                ? Location.GetById(settings.StockLocationId) : null;
            if (stock != null)
            {
                stationPriceGroup = stock.PriceGroup;
            }
        }
        catch
        {
            // The retail price group stays.
        }

        // The combined group decides the price column and is also kept on the menu for combo
        // pricing.
        PriceGroup group = Operation.GetPriceGroup(basePriceGroup, stationPriceGroup);
        // Prefixed with the goods alias because the query also joins goodsgroups.
        string column = "g." + PriceColumn(group);
        // Groups load first so Restrict and PruneEmpty can work on them once the items are in.
        GuestMenu menu = new GuestMenu { LoadedAt = DateTime.UtcNow, Groups = LoadGroups(), PriceGroup = group };
        // Goods of hidden groups and goods with type bit 32 are left out.
        using (IDataReader r = BusinessDomain.DataAccessProvider.ExecuteReader(
            @"
                SELECT g.ID, COALESCE(g.Name, '') AS Name, ABS(g.GroupID) AS GroupId, COALESCE(gg.Code, '') AS GroupCode,
                       COALESCE(gg.Name, '') AS GroupName, COALESCE(g.Measure1, '') AS MUnit, COALESCE(" + column + @", 0) AS Price,
                       COALESCE(vg.VATValue, 0) AS VatRate, COALESCE(g.Type, 0) AS Type,
                       CASE WHEN im.GoodsID IS NULL THEN 0 ELSE 1 END AS HasImage
                  FROM goods g
                  LEFT JOIN goodsgroups gg ON gg.ID = ABS(g.GroupID)
                  LEFT JOIN vatgroups vg ON vg.ID = g.TaxGroup
                  LEFT JOIN (SELECT DISTINCT GoodsID FROM goodsimages) im ON im.GoodsID = g.ID
                 WHERE g.ID > 0 AND g.Deleted <> -1 AND g.IsVeryUsed = -1 AND COALESCE(" + column + @", 0) > 0
                 ORDER BY gg.Code, g.Name", Array.Empty<DbParam>()))
        {
            while (r.Read())
            {
                string groupName = GuestDb.Text(r, "GroupName");
                if (groupName.StartsWith("-", StringComparison.Ordinal) || (GuestDb.Long(r, "Type") & 32) != 0)
                {
                    continue;
                }
                // Besides the filters in the code, the query keeps only goods with a positive ID,
                // Deleted other than -1, IsVeryUsed = -1, and a positive price in the chosen
                // column. The group id is read as ABS(GroupID).
                menu.Items.Add(new GuestMenuItem
                {
                    Id = GuestDb.Long(r, "ID"),
                    Name = GuestDb.Text(r, "Name"),
                    GroupId = GuestDb.Long(r, "GroupId"),
                    GroupCode = GuestDb.Text(r, "GroupCode"),
                    MUnit = GuestDb.Text(r, "MUnit"),
                    Price = GrossPrice(GuestDb.Double(r, "Price"), GuestDb.Double(r, "VatRate"), vatIncluded),
                    HasImage = GuestDb.Long(r, "HasImage") != 0,
                });
            }
        }
        // Restrict already prunes when a selection exists; this second prune also removes empty
        // groups when there is no selection.
        Restrict(menu, settings?.MenuGroupIds);
        menu.Groups = PruneEmpty(menu.Groups, menu.Items);
        menu.Modifiers = RestaurantModifiers.Load();

        // The sold-out set is fetched once and reused both for each item's flag and for every
        // combo's availability.
        ISet<long> soldOut = SoldOutList.Get();
        foreach (GuestMenuItem item in menu.Items)
        {
            item.SoldOut = soldOut.Contains(item.Id);
            // Each item with a cached combo definition is flagged as a combo and gets its combo
            // menu priced at the menu's group. Combos are appended in item order.
            ComboDefinition definition = ComboDefinition.Cache.Get(item.Id);
            if (definition != null)
            {
                item.IsCombo = true;
                Combo.ComboMenuDefinition combo = Combo.ComboMenu.For(definition, group, soldOut);
                item.SoldOut = item.SoldOut || !combo.Available;
                menu.Combos.Add(combo);
            }
        }
        return menu;
    }
}
