namespace Warehouse.Data;

/// <summary>
/// The kind of settled document behind an accounting entry — the
/// settlement, not the stock document. The built-in 1/2 are the
/// InvoiceType of a settlement, which is what the counters filter on.
/// </summary>
public static class PostingSourceTypes
{
    /// <summary>A sale settled in TInvoice.</summary>
    public const int SaleSettlement = 9002;
    /// <summary>A purchase settled in TInvoice.</summary>
    public const int PurchaseSettlement = 9001;
    /// <summary>A payroll journal entry.</summary>
    public const int Payroll = 9003;
    /// <summary>A monthly depreciation run.</summary>
    public const int Depreciation = 9004;
    /// <summary>A manually entered journal.</summary>
    public const int Manual = 9005;
    /// <summary>A stock-taking shortage.</summary>
    public const int InventoryShortage = 9006;
    /// <summary>A stock-taking surplus.</summary>
    public const int InventorySurplus = 9007;
    /// <summary>A shortage written off to an expense account.</summary>
    public const int ShortageToExpense = 9008;
    /// <summary>A shortage charged to someone.</summary>
    public const int ShortageToResponsible = 9009;
    /// <summary>A surplus taken as income.</summary>
    public const int SurplusToIncome = 9010;
    /// <summary>A confirmed loss charged to the business.</summary>
    public const int LossToExpense = 9011;
    /// <summary>A confirmed loss charged to the member responsible.</summary>
    public const int LossToResponsible = 9012;
    /// <summary>A charge of money to a third party, recorded from a Journal.</summary>
    public const int JournalCharge = 9013;
    /// <summary>Money recovered against a charge, recorded from a Journal.</summary>
    public const int JournalCollection = 9014;
    /// <summary>Two users' parts of a Journal handed over between them.</summary>
    public const int JournalUserSettlement = 9015;
    /// <summary>A currency balance restated at the rate in force at the date of
    /// the report.</summary>
    public const int CurrencyRevaluation = 9016;
    /// <summary>A transaction a cash book settled.</summary>
    public const int Cashbook = 9018;
    /// <summary>A cash shortage found when a cash book is settled.</summary>
    public const int CashShortage = 9019;
    /// <summary>The same, the other way round.</summary>
    public const int CashSurplus = 9020;
    /// <summary>A supporting record of the count itself.</summary>
    public const int CashCount = 9021;
    /// <summary>A fixed asset recorded short at stock-taking, under investigation.</summary>
    public const int AssetShortage = 9022;
    /// <summary>A fixed asset surplus, under investigation.</summary>
    public const int AssetSurplus = 9023;
    /// <summary>An uncollectible receivable, under investigation.</summary>
    public const int ReceivableLoss = 9024;
    /// <summary>An unrecognised payable, under investigation.</summary>
    public const int PayableSurplus = 9025;
    /// <summary>The reversal of a currency revaluation.</summary>
    public const int CurrencyRevaluationReversal = 9026;
    /// <summary>An accrued expense booked at closing.</summary>
    public const int ClosingAccrual = 9027;
    /// <summary>The opposite entry for a <see cref="ClosingAccrual"/>.</summary>
    public const int AccrualReversal = 9028;

    /// <summary>The sales tax owed to government, raised when a period is closed.</summary>
    public const int VatSettlement = 9029;
    /// <summary>A landed cost added to stock already in it.</summary>
    public const int InventoryRevaluation = 9030;
    /// <summary>A cost booked against a transfer.</summary>
    public const int TransferCost = 9031;
    /// <summary>The year's profit or loss carried to equity once a year is closed.</summary>
    public const int YearEndClose = 9999;

    /// <summary>Every source type with the name a report shows for it.</summary>
    public static readonly (int Type, string Name)[] All =
    [
        (0, "No source document"),
        (1, "Purchase"),
        (2, "Sale"),
        (3, "Waste"),
        (4, "Stock-taking"),
        (5, "Production in"),
        (6, "Production out"),
        (7, "Transfer in"),
        (8, "Transfer out"),
        (9, "Point of sale"),
        (11, "Write-off"),
        (12, "Purchase order"),
        (15, "Consignment"),
        (16, "Consignment sale"),
        (17, "Consignment return"),
        (19, "Sales order"),
        (24, "Production materials"),
        (25, "Production product"),
        (26, "Debit note"),
        (27, "Credit note"),
        (34, "Return"),
        (39, "Purchase return"),
        (SaleSettlement, "Sales"),
        (PurchaseSettlement, "Purchases"),
        (Payroll, "Payroll"),
        (VatSettlement, "VAT settlement"),
        (Depreciation, "Depreciation"),
        (Manual, "Manual entry"),
        (InventoryShortage, "Inventory shortage"),
        (InventorySurplus, "Inventory surplus"),
        (ShortageToExpense, "Shortage written off"),
        (ShortageToResponsible, "Shortage charged to someone"),
        (SurplusToIncome, "Surplus as income"),
        (LossToExpense, "Loss written off"),
        (LossToResponsible, "Loss charged to someone"),
        (JournalCharge, "Journal charge"),
        (JournalCollection, "Journal collection"),
        (JournalUserSettlement, "Journal hand-over"),
        (CurrencyRevaluation, "Currency revaluation"),
        (Cashbook, "Cash book"),
        (CashShortage, "Cash shortage"),
        (CashSurplus, "Cash surplus"),
        (AssetShortage, "Fixed asset shortage under investigation"),
        (AssetSurplus, "Fixed asset surplus under investigation"),
        (ReceivableLoss, "Uncollectible receivable under investigation"),
        (PayableSurplus, "Unrecognised payable under investigation"),
        (CashCount, "Cash count"),
        (CurrencyRevaluationReversal, "Currency revaluation reversal"),
        (ClosingAccrual, "Closing accrual"),
        (AccrualReversal, "Accrual reversal"),
        (InventoryRevaluation, "Landed cost"),
        (TransferCost, "Transfer cost"),
        (YearEndClose, "Year-end close")
    ];

    /// <summary>The name of a source type, or its number when it has none.</summary>
    public static string NameOf(int type)
    {
        // First match wins, so a type listed twice shows its first name.
        foreach (var entry in All)
        {
            if (entry.Type == type)
                return entry.Name;
        }

        // An unknown type shows as its number, never as empty.
        return type.ToString();
    }

    /// <summary>
    /// Only the sale and purchase settlements count; every other type is false.
    /// </summary>
    public static bool IsSettlement(int sourceType)
        => sourceType == SaleSettlement || sourceType == PurchaseSettlement;

    /// <summary>Credit notes, debit notes and consignment sales.</summary>
    public static bool IsValueOnly(int sourceType)
        => sourceType == 27 || sourceType == 26 || sourceType == 16;

    /// <summary>The operation types a settlement of this kind settles.</summary>
    public static int[] SettledOperationTypes(int sourceType)
    {
        // A sale settlement settles sales (2) and consignment sales (16); every other type, not
        // only a purchase settlement, gives purchase (1).
        if (sourceType == SaleSettlement)
            return [2, 16];

        return [1];
    }

    /// <summary>
    /// Comma-separated list for an SQL IN clause, e.g. "2,16" for a sale settlement.
    /// </summary>
    public static string SettledOperationTypesSql(int sourceType)
        => string.Join(",", SettledOperationTypes(sourceType));

    /// <summary>
    /// +1 for a sale settlement; -1 for every other type, purchases included.
    /// </summary>
    public static int SettlementSign(int sourceType)
        => sourceType == SaleSettlement ? 1 : -1;
}
