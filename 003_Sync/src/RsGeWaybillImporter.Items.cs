using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Sync.Common.RsGe;

/// <summary>
/// The making of the items of a received waybill: its goods that no item has yet, a line with an EAN-13 or EAN-8 code by that
/// barcode; a line the seller codes its own way (a service rendered) only when services are asked
/// for, known by the seller's code among the item's partner codes.
/// </summary>
internal sealed partial class RsGeWaybillImporter
{
    private static void HandleItems (RsGeWaybillDescription waybill, bool includeServices, Dictionary<string, Partner> partners, List<Item> loadedItems)
    {
        Partner seller = GetSeller (waybill, partners);
        foreach (RsGeWaybillDetailDescription detail in waybill?.Details ?? new RsGeWaybillDetailDescription [0]) {
            string code = detail.ItemBarcode?.Trim ();
            if (string.IsNullOrEmpty (code) || string.IsNullOrWhiteSpace (detail.ItemName))
                continue;

            bool isBarcode = IsEanBarcode (code);
            if (!isBarcode && (!includeServices || seller == null))
                continue;

            lock (loadedItems) {
                if (loadedItems.Any (i => isBarcode ? i.BarCode == code : i.Properties.OfType<ItemPartnerCodeProperty> ().Any (p => p.Code == code)))
                    continue;
                if (isBarcode ? Item.GetByBarCode (code) != null : Item.GetAll ().Any (i => i.Properties.OfType<ItemPartnerCodeProperty> ().Any (p => p.PartnerId == seller.Id && p.Code == code)))
                    continue;

                var item = new Item { Name = detail.ItemName.Trim (), MUnit = detail.ItemUnit ?? string.Empty, BarCode = isBarcode ? code : string.Empty };
                if (seller != null)
                    item.Properties.Add (new ItemPartnerCodeProperty { Partner = seller, Code = code });
                loadedItems.Add (item);
            }
        }
    }

    /// <summary>The seller by its tax id, then its name; made when both are given and none is found.</summary>
    private static Partner GetSeller (RsGeWaybillDescription waybill, Dictionary<string, Partner> partners)
    {
        string tin = waybill?.SellerTin?.Trim ();
        string name = waybill?.SellerName?.Trim ();
        string key = tin ?? name ?? string.Empty;
        lock (partners) {
            if (partners.TryGetValue (key, out Partner known))
                return known;

            Partner partner = (string.IsNullOrEmpty (tin) ? null : Partner.GetByBulstat (tin)) ?? (string.IsNullOrEmpty (name) ? null : Partner.GetByName (name));
            if (partner == null && !string.IsNullOrEmpty (tin) && !string.IsNullOrEmpty (name))
                partner = new Partner { Name = name, Bulstat = tin }.CommitChanges ();
            return partners [key] = partner;
        }
    }

    /// <summary>Whether the code is an EAN-13 or EAN-8 barcode: its digits with their check digit right.</summary>
    private static bool IsEanBarcode (string code)
    {
        if ((code.Length != 13 && code.Length != 8) || !code.All (char.IsDigit))
            return false;

        int sum = 0;
        for (int i = code.Length - 2, weight = 3; i >= 0; i--, weight = 4 - weight)
            sum += (code [i] - '0') * weight;
        return (10 - sum % 10) % 10 == code [code.Length - 1] - '0';
    }
}
