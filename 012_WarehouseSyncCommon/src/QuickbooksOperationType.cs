/*
 * Enumerates QuickBooks operation kinds: None is zero, SaleReceipt one, Invoice two.
 */
namespace Warehouse.Sync.Common
{
    public enum QuickBooksOperationType
    {
        None = 0,
        SaleReceipt,
        Invoice
    }
}
