using System.Collections.Generic;

namespace Warehouse.Sync.Common.MetroMars
{
    /// <summary>
    /// Staticky mapper pro převod textovych CZ nazvu platebnich metod na Id z ciselníku Warehouse.PaymentType
    /// </summary>
    public static class MetroMarsPaymentTypeMapper
    {
        /// <summary>
        /// Keys must be lowercase and trimmed, since lookups use the text normalized by
        /// MapPaymentType; an entry with capitals or edge spaces would never match.
        /// </summary>
        private static readonly Dictionary<string, string> _paymentTypeMap = new Dictionary<string, string>
        {
            // Cash
            ["platba v hotovosti"] = WarehousePaymentType.Cash,
            ["hotovost"] = WarehousePaymentType.Cash,
            ["prodej se do šuplíku"] = WarehousePaymentType.Cash,
            // BankTransfer
            ["bankovním převodem"] = WarehousePaymentType.BankTransfer,
            ["převod"] = WarehousePaymentType.BankTransfer,
            ["zálohový daňový doklad"] = WarehousePaymentType.BankTransfer,
            // StampVoucher
            ["poukazem"] = WarehousePaymentType.StampVoucher,
            ["poukázka"] = WarehousePaymentType.StampVoucher,
            ["dar - poukázka"] = WarehousePaymentType.StampVoucher,
            ["věcný dar"] = WarehousePaymentType.StampVoucher,
            // Card
            ["platba kartou"] = WarehousePaymentType.Card,
            ["kartou"] = WarehousePaymentType.Card,
            ["karta"] = WarehousePaymentType.Card,
            // Season
            ["sezonka"] = WarehousePaymentType.Season,
        };

        /// <summary>
        /// Prevede nazev (Czech text from Metro Mars) na Id z ciselníku Warehouse.PaymentType
        /// normalizuje velikost pismen a okrajove mezery, pak exact match nad normalizovaným stringem
        /// </summary>
        public static string MapPaymentType(string warehousePaymentType)
        {
            if (string.IsNullOrWhiteSpace(warehousePaymentType))
            {
                // Empty input gets the same fallback string as an unknown name, so callers cannot
                // tell the two apart.
                return "WarehousePaymentType: 0";
            }

            // Only case and outer whitespace are normalized; diacritics and inner spacing must
            // match exactly, so "platba  kartou" or "hotovost " with a non-breaking space stays
            // unmapped.
            var normalized = warehousePaymentType.ToLowerInvariant().Trim();

            return _paymentTypeMap.TryGetValue(normalized, out var id) ? id : "WarehousePaymentType: 0";
        }

        /// <summary>
        /// Map Metro Mars paymentTypeId to `Warehouse.PaymentType` ID
        /// </summary>
        public static string MapPaymentTypeById(long warehousePaymentTypeId)
        {
            // Ids 1 to 5 map in the same order as the groups of the name table; any other id,
            // including 0 and negatives, gets the fallback string.
            switch (warehousePaymentTypeId)
            {
                case 1: return WarehousePaymentType.Cash;
                case 2: return WarehousePaymentType.BankTransfer;
                case 3: return WarehousePaymentType.StampVoucher;
                case 4: return WarehousePaymentType.Card;
                case 5: return WarehousePaymentType.Season;
                default: return "WarehousePaymentType: 0";
            }
        }
    }
}
