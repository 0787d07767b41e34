namespace Warehouse.Data;

/// <summary>
/// Units a date period is measured in.
/// </summary>
public enum DateUnits
{
    None,
    Years,
    HalfYears,
    Months,
    Weeks,
    Month,
    Year,
    Hours,
    Days,
    Day,
    Quarter,
    Hour,
    Week,
    Minute,
}
