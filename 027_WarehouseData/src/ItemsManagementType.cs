namespace Warehouse.Data;

/// <summary>How the goods in stock are valued: at one price of the item, or by the rows of each store with their lots.</summary>
public enum ItemsManagementType
{
    AveragePrice,
    QuickAveragePrice,
    LastPurchasePrice,
    LastQuickPrice,
    /// <summary>Each store row keeps its own price and lot.</summary>
    ByStore
}
