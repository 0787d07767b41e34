namespace Warehouse.Data.Utils;

public static partial class Constants
{
    public const string SPACE = " ";
    public const string PARENTHESIS_RIGHT = ")";
    public const string POINTS = "...";
}
