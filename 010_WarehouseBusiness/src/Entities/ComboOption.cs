using Warehouse.Data;

namespace Warehouse.Business.Entities;

/// <summary>How an option's units are priced when this item is the combo's parent.</summary>
public enum ComboPriceMode
{
    /// <summary>Counted, but the units are already paid for by the combo's own price.</summary>
    Included,
    /// <summary>The option's current catalog price is added on top.</summary>
    CatalogPrice,
    /// <summary>A fixed extra charge, set on the option.</summary>
    Surcharge,
}

/// <summary>
/// One item a combo group offers, within that group.
/// </summary>
public class ComboOption
{
    [DbColumn(DataField.cmbo_id)]
    public long Id { get; set; } = -1;
    [DbColumn(DataField.cmbo_cmbg_id)]
    public long GroupId { get; set; }
    [DbColumn(DataField.cmbo_itm_id)]
    public long ItemId { get; set; }
    [DbColumn(DataField.cmbo_quantity)]
    public double Quantity { get; set; } = 1;
    [DbColumn(DataField.cmbo_price_mode)]
    public int PriceModeDb { get; set; }
    /// <summary>
    /// A plain cast, so an out-of-range stored int becomes an undefined enum value rather than an
    /// error. Anything not Surcharge or CatalogPrice then prices and labels as Included.
    /// </summary>
    public ComboPriceMode PriceMode { get => (ComboPriceMode) PriceModeDb; set => PriceModeDb = (int) value; }
    /// <summary>
    /// Only read when PriceMode is Surcharge; other modes ignore it.
    /// </summary>
    [DbColumn(DataField.cmbo_surcharge)]
    public double Surcharge { get; set; }
    public bool IsDefault { get => IsDefaultDb != 0; set => IsDefaultDb = value ? 1 : 0; }
    [DbColumn(DataField.cmbo_is_default)]
    public int IsDefaultDb { get; set; }
    [DbColumn(DataField.cmbo_sort_order)]
    public int SortOrder { get; set; }

    // The item is looked up in the item cache rather than reloaded per access.
    public Item? Item => Item.Cache.GetById(ItemId);

    // Flattened display conveniences; never saved.
    public string ItemName => Item?.Name ?? string.Empty;
    /// <summary>
    /// Falls back to "Included" for any unmatched mode, which keeps the label in step with
    /// PriceFor.
    /// </summary>
    public string PriceModeLabel => PriceMode switch
    {
        ComboPriceMode.Surcharge => Translator.GetString("Surcharge"),
        ComboPriceMode.CatalogPrice => Translator.GetString("Catalog price"),
        _ => Translator.GetString("Included"),
    };
    /// <summary>
    /// Empty rather than "No" for non-default options, so a list only marks the default one.
    /// </summary>
    public string IsDefaultLabel => IsDefault ? Translator.GetString("Yes") : string.Empty;

    /// <summary>Unit price contributed per unit of this option, for the given receipt price group.</summary>
    public double PriceFor(PriceGroup priceGroup) => PriceMode switch
    {
        ComboPriceMode.Surcharge => Surcharge,
        ComboPriceMode.CatalogPrice => Item?.GetPriceGroupPrice(priceGroup) ?? 0,
        _ => 0,
    };

    /// <summary>
    /// A shallow copy is a full copy here: every field is a value or string, and Item is looked up
    /// again by ItemId.
    /// </summary>
    public ComboOption Clone() => (ComboOption) MemberwiseClone();
}
