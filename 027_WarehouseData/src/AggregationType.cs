namespace Warehouse.Data;

/// <summary>How a report column's values are gathered: as they are, as a group, or by an aggregate function.</summary>
public enum AggregationType
{
    None,
    GroupBy,
    Min,
    Max,
    Average,
    Sum,
    Count
}
