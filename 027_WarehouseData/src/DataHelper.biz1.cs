namespace Warehouse.Data;

public static partial class DataHelper
{
    /// <summary>The business works round the clock, so a document keeps the time it was made at.</summary>
    public static bool Is24HoursMode { get; set; }
}
