/*
 * Declares the data shapes for viewing and editing catalogue items, with no behaviour of their
 * own. ItemCatalog carries the choice lists, defaults and permission flags an item form needs.
 * ItemDetail is one item as read, with its prices, stock per location, and purchase and sale
 * history. ItemSaveRequest is what a client sends back to store an item.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Business.Capture
{
    public sealed class ItemGroupOption
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public sealed class ItemVatOption
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Rate { get; set; }
    }

    /// <summary>
    /// Key identifies the price field, and Label is the text shown next to it.
    /// </summary>
    public sealed class ItemPriceField
    {
        public string Key { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
    }

    /// <summary>
    /// Groups, VAT groups, units and price fields start as empty lists rather than null.
    /// </summary>
    public sealed class ItemCatalog
    {
        public List<ItemGroupOption> Groups { get; set; } = new List<ItemGroupOption>();
        public List<ItemVatOption> VatGroups { get; set; } = new List<ItemVatOption>();
        public List<string> Units { get; set; } = new List<string>();
        public List<ItemPriceField> PriceFields { get; set; } = new List<ItemPriceField>();
        public long DefaultGroupId { get; set; }
        public long DefaultVatGroupId { get; set; }
        public bool VatIncluded { get; set; }
        public bool HideCost { get; set; }
        public bool AutoCodes { get; set; }
        /// <summary>
        /// Three separate flags, so a user may be allowed to view items without being allowed to
        /// create or edit them.
        /// </summary>
        public bool CanView { get; set; }
        public bool CanCreate { get; set; }
        public bool CanEdit { get; set; }
    }

    public sealed class ItemStockRow
    {
        public string Location { get; set; } = string.Empty;
        public double Quantity { get; set; }
    }

    /// <summary>
    /// Serves as one row of both the Purchases and the Sales lists in ItemDetail.
    /// </summary>
    public sealed class ItemHistoryRow
    {
        public DateTime Date { get; set; }
        public string Number { get; set; } = string.Empty;
        public string Partner { get; set; } = string.Empty;
        public string Location { get; set; } = string.Empty;
        public double Quantity { get; set; }
        public double Price { get; set; }
    }

    public sealed class ItemDetail
    {
        public long Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Name2 { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Barcode1 { get; set; } = string.Empty;
        public string Barcode2 { get; set; } = string.Empty;
        public string Barcode3 { get; set; } = string.Empty;
        public string Catalog1 { get; set; } = string.Empty;
        public string Catalog2 { get; set; } = string.Empty;
        public string Catalog3 { get; set; } = string.Empty;
        public string MUnit { get; set; } = string.Empty;
        public string MUnit2 { get; set; } = string.Empty;
        /// <summary>
        /// Ratio defaults to 1 rather than 0.
        /// </summary>
        public double Ratio { get; set; } = 1;
        public double MinQuantity { get; set; }
        public double NominalQuantity { get; set; }
        public long GroupId { get; set; }
        public string GroupName { get; set; } = string.Empty;
        public long VatGroupId { get; set; }
        public double VatRate { get; set; }
        /// <summary>
        /// Cost, markup and margin are nullable, so each can be absent instead of reading as 0.
        /// </summary>
        public double? Cost { get; set; }
        public double? MarkupPercent { get; set; }
        public double? MarginPercent { get; set; }
        public bool HasImage { get; set; }
        public bool Inventory { get; set; }
        /// <summary>
        /// TotalStock stands beside the per-location rows in Stock.
        /// </summary>
        public double TotalStock { get; set; }
        /// <summary>
        /// Prices maps a string key to an amount and starts empty rather than null.
        /// </summary>
        public Dictionary<string, double> Prices { get; set; } = new Dictionary<string, double>();
        public List<ItemStockRow> Stock { get; set; } = new List<ItemStockRow>();
        public List<ItemHistoryRow> Purchases { get; set; } = new List<ItemHistoryRow>();
        public List<ItemHistoryRow> Sales { get; set; } = new List<ItemHistoryRow>();
    }

    public sealed class ItemSaveRequest
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Description { get; set; }
        public string Barcode1 { get; set; }
        public string Barcode2 { get; set; }
        public string Barcode3 { get; set; }
        public string Catalog1 { get; set; }
        public string Catalog2 { get; set; }
        public string Catalog3 { get; set; }
        public string MUnit { get; set; }
        public string MUnit2 { get; set; }
        /// <summary>
        /// These nullable numbers let a request leave a value unset, which is distinct from sending
        /// 0.
        /// </summary>
        public double? Ratio { get; set; }
        public double? MinQuantity { get; set; }
        public double? NominalQuantity { get; set; }
        /// <summary>
        /// GroupId and VatGroupId are plain longs, so an omitted value arrives as 0.
        /// </summary>
        public long GroupId { get; set; }
        public long VatGroupId { get; set; }
        public double? Cost { get; set; }
        /// <summary>
        /// Prices starts empty, so a request that sends no prices still has a dictionary to read.
        /// </summary>
        public Dictionary<string, double> Prices { get; set; } = new Dictionary<string, double>();
    }
}
