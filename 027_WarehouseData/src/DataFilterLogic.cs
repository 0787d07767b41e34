namespace Warehouse.Data;

/// <summary>
/// How a filter compares a field with its values.
/// </summary>
public enum DataFilterLogic
{
    HasFlags,
    OneOf,
    Equals,
    Same,
    Equal,
    ExactMatch,
    In,
    GreaterThanOrEqual,
    GreaterEqual,
    BitwiseAnd,
    IntervalBetween,
    Between,
    MaskNotMatch,
    And,
    GreaterOrEqual,
    Include,
    LessThan,
}
