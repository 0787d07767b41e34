namespace Warehouse.Data;

/// <summary>How the goods in stock are valued; the kinds by a price keep no lots.</summary>
public enum ItemsManagementType
{
    AveragePrice,
    QuickAveragePrice,
    LastPurchasePrice,
    LastQuickPrice
}
