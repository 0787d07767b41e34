namespace Warehouse.Data;

/// <summary>The columns the dashboard summary and its export both speak,
/// in the order the figures are read: by entity, the breakdown by payment
/// type, and the goods figures.</summary>
public static class SummaryColumns
{
    /// <summary>
    /// Column positions in each entity row; Names holds the header for each one at the same index.
    /// </summary>
    public const int EntityId = 0;
    public const int AccountsReceivable = 1;
    public const int Cash = 2;
    public const int Transfer = 3;
    public const int Bank = 4;
    public const int Other = 5;
    public const int Total = 6;
    public const int Discount = 7;
    public const int Cost = 8;
    public const int Currency = 9;
    public const int Returns = 10;
    public const int CostReturns = 11;
    public const int WriteOff = 12;
    /// <summary>
    /// Width of an entity row; Names has this many entries.
    /// </summary>
    public const int Count = 13;

    public static readonly string[] Names =
    [
        "EntityId", "Accounts receivable", "Cash", "Transfer", "To bank account",
        "Other", "Total", "Discount", "Cost", "Currency",
        "Returns", "Cost Returns", "Write-Off"
    ];
}
