using System;

namespace Warehouse.Sync.Common.MetroMars
{
    /// <summary>
    /// Metro Mars invoice/order data structure
    /// </summary>
    public class MetroMarsInvoice
    {
        /// <summary>
        /// Mars internal ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Mars invoice/order number
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Invoice/order date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Supplier name
        /// </summary>
        public string SupplierName { get; set; }

        /// <summary>
        /// Supplier tax number
        /// </summary>
        public string SupplierTaxNumber { get; set; }

        /// <summary>
        /// Total order amount
        /// </summary>
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Currency code (ISO 4217)
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Order status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Order detail lines
        /// </summary>
        public MetroMarsInvoiceDetail[] Details { get; set; }

        /// <summary>
        /// Initializes a new instance of the MetroMarsInvoice class.
        /// </summary>
        public MetroMarsInvoice()
        {
            // Starts as an empty array so Details is never null until a caller assigns null.
            Details = Array.Empty<MetroMarsInvoiceDetail>();
        }
    }

    /// <summary>
    /// Metro Mars order detail line
    /// </summary>
    public class MetroMarsInvoiceDetail
    {
        /// <summary>
        /// Item code
        /// </summary>
        public string ItemCode { get; set; }

        /// <summary>
        /// Item name
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Measure unit code
        /// </summary>
        public string MeasureUnit { get; set; }

        /// <summary>
        /// Ordered quantity
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Unit price without tax
        /// </summary>
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Tax rate
        /// </summary>
        public decimal TaxRate { get; set; }
    }
}
