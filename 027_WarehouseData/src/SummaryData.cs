namespace Warehouse.Data;

/// <summary>A name and the two figures the boxes read: quantity and amount.</summary>
public sealed class SummaryAmount
{
    public string Name { get; set; } = string.Empty;
    public double Quantity { get; set; }
    public double Amount { get; set; }
}

/// <summary>
/// Sales amount and cost for one calendar day.
/// </summary>
public sealed class SummaryDay
{
    public DateTime Day { get; set; }
    public double Amount { get; set; }
    public double Cost { get; set; }
}

public sealed class SummaryHour
{
    /// <summary>DAYOFWEEK from MySQL: 1 is Sunday.</summary>
    public int Dow { get; set; }
    /// <summary>
    /// Hour of the day the amount was taken.
    /// </summary>
    public int Hour { get; set; }
    public double Amount { get; set; }
}

/// <summary>
/// Stock on hand against what was sold, for one good.
/// </summary>
public sealed class SummaryStock
{
    public string Name { get; set; } = string.Empty;
    public double Stock { get; set; }
    public double Sold { get; set; }
}

/// <summary>
/// Everything the dashboard's summary tab reads for a period: the per-entity
/// breakdown, and the analytic tables the boxes aggregate themselves.
/// </summary>
public sealed class SummaryData
{
    /// <summary>One row per entity, <see cref="SummaryColumns"/> in order.
    /// Every consumer reads columns by index.</summary>
    public List<double[]> Entities { get; } = [];

    /// <summary>
    /// Amount of all goods together, the whole that TopGoods and the ranking are read against.
    /// </summary>
    public double GoodsTotalAmount { get; set; }
    public List<SummaryAmount> TopGoods { get; } = [];
    public List<SummaryAmount> ByGroups { get; } = [];
    public List<SummaryDay> ByDay { get; } = [];
    public List<SummaryAmount> PaymentMix { get; } = [];
    public List<SummaryAmount> GoodsRanking { get; } = [];
    public List<SummaryHour> ByHour { get; } = [];
    public List<SummaryStock> StockCover { get; } = [];
}
