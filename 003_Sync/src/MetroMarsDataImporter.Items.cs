using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Sync.Common.MetroMars;

/// <summary>
/// The making of the items of a METRO invoice: each line whose METRO article no item has yet becomes an item with the article's
/// EAN as its barcode and, with the supplier known, METRO's article code and price as its partner
/// code and price.
/// </summary>
internal sealed partial class MetroMarsDataImporter
{
    private static void ProcessInvoice (MetroMarsInvoice invoice, Partner partner, MetroMarsConnector connector, List<Item> data)
    {
        foreach (MetroMarsInvoiceDetail detail in invoice?.Details ?? new MetroMarsInvoiceDetail [0]) {
            if (string.IsNullOrWhiteSpace (detail.ItemCode) || string.IsNullOrWhiteSpace (detail.ItemName))
                continue;

            connector.SubsysLookup.TryGetValue (detail.ItemCode, out MetroMarsArticleLibraryItem article);
            string barcode = article?.Ean ?? string.Empty;
            lock (data) {
                if (data.Any (i => i.Properties.OfType<ItemPartnerCodeProperty> ().Any (p => p.Code == detail.ItemCode) || barcode.Length > 0 && i.BarCode == barcode))
                    continue;
                if (barcode.Length > 0 && Item.GetByBarCode (barcode) != null ||
                    partner != null && Item.GetAll ().Any (i => i.Properties.OfType<ItemPartnerCodeProperty> ().Any (p => p.PartnerId == partner.Id && p.Code == detail.ItemCode)))
                    continue;

                var item = new Item { Name = detail.ItemName.Trim (), MUnit = detail.MeasureUnit ?? string.Empty, BarCode = barcode, Cost = (double) detail.UnitPrice };
                if (partner != null)
                    item.Properties.Add (new ItemPartnerCodeProperty { Partner = partner, Code = detail.ItemCode, Price = (double) detail.UnitPrice });
                data.Add (item);
            }
        }
    }
}
