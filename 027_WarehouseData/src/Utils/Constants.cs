namespace Warehouse.Data.Utils;

public static partial class Constants
{
    /// <summary>The translation context of the screen saver's strings.</summary>
    public const string ScreenSaver = "ScreenSaver";
}

/// <summary>The picture effects of a TV screen beside the slide show's own.</summary>
public enum ImageTvEffect
{
    None
}
