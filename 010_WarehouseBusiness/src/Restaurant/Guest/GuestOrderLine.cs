using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Restaurant.Guest;

/// <summary>One line as the guest sent it, before any server pricing runs.</summary>
public sealed class GuestOrderLineInput
{
    public long ItemId { get; set; }
    /// <summary>
    /// Guest input is sent before pricing, so the server must check item and quantity.
    /// </summary>
    public int Quantity { get; set; }
    public string[] Modifiers { get; set; }
    public string Note { get; set; }
    /// <summary>One chosen goods item per combo slot; only combo lines carry them.</summary>
    public long[] ComboOptions { get; set; }
}

/// <summary>
/// One ordered line after the server prices it: name and price come from the goods, the modifier tags
/// are the display list.
/// </summary>
public sealed class GuestOrderLine
{
    public long ItemId { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public double Price { get; set; }
    public List<string> Modifiers { get; set; } = new List<string>();
    public string Note { get; set; } = string.Empty;
    /// <summary>The chosen option per combo slot; only combo lines carry them.</summary>
    public List<long> ComboOptions { get; set; } = new List<long>();
    /// <summary>The combo components of the line.</summary>
    public List<string> Components { get; set; } = new List<string>();
}
