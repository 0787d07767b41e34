/*
 * Defines plain data holders for an incoming waybill from a supplier and its goods lines, with no
 * logic of their own. Every string property starts as an empty string rather than null. Lines is
 * get-only but initialized, so callers fill the existing list rather than replace it.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Business.RsGe
{
    /// <summary>
    /// Incoming waybill (overhead invoice) issued towards the registered
    /// payer by a supplier.
    /// </summary>
    public class RsGeIncomingWaybill
    {
        public long Id { get; set; }
        public string Number { get; set; } = string.Empty;
        public DateTime? Date { get; set; }
        public string SellerTin { get; set; } = string.Empty;
        public string SellerName { get; set; } = string.Empty;
        public string StartAddress { get; set; } = string.Empty;
        public double Amount { get; set; }
        public int Status { get; set; }
        public List<RsGeIncomingLine> Lines { get; } = new List<RsGeIncomingLine>();
    }

    /// <summary>
    /// One goods line of the waybill; the unit is kept both as an id and as text, and VatType stays
    /// a raw integer.
    /// </summary>
    public class RsGeIncomingLine
    {
        public string Name { get; set; } = string.Empty;
        public string Barcode { get; set; } = string.Empty;
        public int UnitId { get; set; }
        public string UnitText { get; set; } = string.Empty;
        public double Quantity { get; set; }
        public double Price { get; set; }
        public int VatType { get; set; }
    }
}
