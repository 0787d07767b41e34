namespace Warehouse.Data;

public static partial class DataHelper
{
    /// <summary>The product's own name that its embedded resources start with (Warehouse.Images.add32.gif ...).</summary>
    public static string ProductNameAlternative { get; set; } = "Warehouse";
}
