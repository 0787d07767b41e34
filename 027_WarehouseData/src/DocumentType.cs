namespace Warehouse.Data;

/// <summary>The kind of a document (an invoice or a note that corrects one) that the documents table keeps.</summary>
public enum DocumentType
{
    Invoice,
    CreditNote,
    DebitNote,
    PurchaseReceipt,
    None,
    OtherIncomeAccrued,
    OtherExpensesAccrued
}
