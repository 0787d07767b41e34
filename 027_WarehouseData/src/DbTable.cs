namespace Warehouse.Data;

/// <summary>
/// Tables that images, documents and menu actions are tied to.
/// </summary>
public enum DbTable
{
    Operation,
    Operations,
    Invoice,
    Item,
    Document,
    CashAccountImages,
    Sales,
    PurchaseReceipt,
    Payments,
    Documents,
}
