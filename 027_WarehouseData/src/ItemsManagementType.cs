namespace Warehouse.Data;

/// <summary>How the goods in stock are valued: at one price of the item, or by the rows of each store with their lots.</summary>
public enum ItemsManagementType
{
    AveragePrice,
    QuickAveragePrice,
    LastPurchasePrice,
    LastQuickPrice,
    /// <summary>Each store row keeps its own price and lot.</summary>
    ByStore,
    // The ways of valuing stock that the purchase cost recalculation (015) works by: at the
    // average price of all stores, at the average price of each store, and at the moving average.
    WriteOffPrice,
    HCG,
    MacPrice,
    /// <summary>The average price recalculated with each operation, as the sync's stock transfers keep it.</summary>
    RealTimeAveragePrice
}
