/*
 * Enumerations for document templates and document kinds. DocTemplateMode defaults to Blocks and
 * DocTemplateScope to Tenant, both being 0.
 */
namespace Warehouse.Business.Documents
{
    public enum DocTemplateMode
    {
        Blocks = 0,
        Html = 1
    }

    public enum DocTemplateScope
    {
        Tenant = 0,
        Location = 1,
        PartnerGroup = 2
    }

    /// <summary>
    /// Kinds run from 1 through 68 with no gaps, and none is 0, so a default value names no
    /// document. Receipts for operations come first, then invoices and commercial papers, then
    /// accounting registers and statements, cash and bank forms, asset and inventory forms, expense
    /// reports, payroll and HR forms, and finally service and delivery requests.
    /// </summary>
    public enum DocumentKind
    {
        SaleReceipt = 1,
        PurchaseReceipt = 2,
        TransferReceipt = 3,
        TransferOrderReceipt = 4,
        WasteReceipt = 5,
        WriteOffReceipt = 6,
        StockTakingReceipt = 7,
        ProductionReceipt = 8,
        PurchaseOrderReceipt = 9,
        SalesOrderReceipt = 10,
        PurchaseReturnReceipt = 11,
        SaleReturnReceipt = 12,
        OfferReceipt = 13,
        Invoice = 14,
        InternationalInvoice = 15,
        Payslip = 16,
        Proforma = 17,
        Warranty = 18,
        DeliveryNote = 19,
        RouteSheet = 20,
        WorkOrder = 21,
        MaterialIssue = 22,
        Contract = 23,
        JournalVoucher = 24,
        JournalVoucherBook = 25,
        GeneralLedger = 26,
        SubsidiaryLedger = 27,
        OperationsRegister = 28,
        BalanceSheetStatement = 29,
        TrialBalanceStatement = 30,
        IncomeStatementReport = 31,
        FinancialPerformanceStatement = 32,
        FinancialStatementNotes = 33,
        CashReceipt = 34,
        PettyCashVoucher = 35,
        FundReimbursement = 36,
        AdvancesControl = 37,
        CashCount = 38,
        BankInstrumentsRegister = 39,
        BankReconciliationStatement = 40,
        AssetMovement = 41,
        AssetsByArea = 42,
        DepreciationRegister = 43,
        AssetLedgerCard = 44,
        PhysicalInventorySheet = 45,
        InventoryAdjustment = 46,
        InventorySubledger = 47,
        GoodsReceipt = 48,
        ClaimReport = 49,
        AdjustmentFileForm = 50,
        ExpensesByElementStatement = 51,
        ExpenseAnalysis = 52,
        ReceivablesValuationReport = 53,
        PayrollDataControl = 54,
        PayrollPreList = 55,
        AttendanceControl = 56,
        VacationLedger = 57,
        PayrollSheet = 58,
        PayrollMovement = 59,
        PayrollNotification = 60,
        ServiceRecord = 61,
        ServiceCertificate = 62,
        CollectionAuthorisation = 63,
        DespatchOrder = 64,
        DeliveryRequest = 65,
        IssueReturnVoucher = 66,
        ServiceRequest = 67,
        ConsignmentReceipt = 68
    }
}
