namespace Warehouse.Presentation.Listing
{
    /// <summary>
    /// Keys of the document filters of the accounting export, one per kind of document; the filters' saved
    /// states are kept under them.
    /// </summary>
    public static class FilterLabels
    {
        public const string TypeInvoicingIssued = "InvoicingIssued";
        public const string TypeInvoicingReceived = "InvoicingReceived";
        public const string TypeRevisal = "Revisal";
        public const string TypeRevisalReceived = "RevisalReceived";
        public const string TypeDebitNote = "DebitNote";
        public const string TypeDebitNoteReceived = "DebitNoteReceived";
        public const string TypeOperation = "Operation";
        public const string TypeSale = "Sale";
        public const string TypeCashFlow = "CashFlow";
    }

    /// <summary>
    /// Key of the accounting export's main filter, over all its documents.
    /// </summary>
    public static class FilterLabelsCash
    {
        public const string Type = "Cash";
    }
}
