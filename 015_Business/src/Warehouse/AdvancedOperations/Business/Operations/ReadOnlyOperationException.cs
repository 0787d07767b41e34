using System;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>A booking's sale line may not be changed: the sale has documents (an invoice) issued for it.</summary>
    public class ReadOnlyOperationException : Exception
    {
        public enum ErrorReason
        {
            LinkedDocuments,
            HasInvoice,
            InWork
        }

        public ErrorReason Reason { get; set; }
        public long SaleId { get; set; }
        public string InvoiceNumber { get; set; }
    }
}
