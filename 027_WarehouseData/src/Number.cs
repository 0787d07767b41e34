namespace Warehouse.Data;

/// <summary>
/// Comparisons of amounts and quantities that forgive the rounding noise of floating point.
/// </summary>
public static class Number
{
    /// <summary>Differences smaller than this count as none.</summary>
    public const double Epsilon = 0.0000001;

    public static bool IsZero(this double value) => Math.Abs(value) < Epsilon;

    public static bool IsEqualTo(this double value, double other) => IsZero(value - other);

    /// <summary>Rounds half away from zero to the given number of digits.</summary>
    public static double Round(double value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);
}
