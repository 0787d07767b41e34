using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Entities;

/// <summary>
/// A combo group belonging to an item (the "combo" is the item itself). Carries
/// its own options, each option referencing another Item by id — the group is
/// a grouping only and does not duplicate stock or price columns.
/// </summary>
public class ComboGroup
{
    [DbColumn(DataField.cmbg_id)]
    public long Id { get; set; } = -1;
    [DbColumn(DataField.cmbg_itm_id)]
    public long ItemId { get; set; }
    [DbColumn(DataField.cmbg_name, 100)]
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Any value above 0 makes the group Mandatory.
    /// </summary>
    [DbColumn(DataField.cmbg_min_select)]
    public int MinSelect { get; set; }
    [DbColumn(DataField.cmbg_max_select)]
    public int MaxSelect { get; set; } = 1;
    /// <summary>
    /// Stored as an int column (0/1); any non-zero value read back counts as hidden.
    /// </summary>
    public bool Hidden { get => HiddenDb != 0; set => HiddenDb = value ? 1 : 0; }
    [DbColumn(DataField.cmbg_hidden)]
    public int HiddenDb { get; set; }
    [DbColumn(DataField.cmbg_sort_order)]
    public int SortOrder { get; set; }

    // Neither is storable: MinSelect already covers it, the label is localized display.
    public bool Mandatory => MinSelect > 0;

    /// <summary>
    /// Prefers the option flagged default, else the first option; null when the group has no
    /// options.
    /// </summary>
    public ComboOption DefaultOption => Options.FirstOrDefault(o => o.IsDefault) ?? Options.FirstOrDefault();

    public string HiddenLabel => !Hidden ? Translator.GetString("No") : Translator.GetString("Yes");

    public List<ComboOption> Options { get; private set; } = new();

    public ComboGroup Clone()
    {
        var clone = (ComboGroup) MemberwiseClone();
        clone.Options = new List<ComboOption>();
        clone.Options.AddRange(Options.Select(o => o.Clone()));
        return clone;
    }
}
