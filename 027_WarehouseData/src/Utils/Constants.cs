namespace Warehouse.Data.Utils;

public static partial class Constants
{
    /// <summary>The translation context of the screen saver's strings.</summary>
    public const string ScreenSaver = "ScreenSaver";
    /// <summary>The help topic of the dashboard's dialogs.</summary>
    public const string HELP_DASHBOARD = "Dashboard";
    /// <summary>The root widget of the dashboard's report chooser layout.</summary>
    public const string FORM_NAME = "dlgChooseReport";

    /// <summary>Where add-ins give the pages of their own operation types (IOperationPageCreator).</summary>
    public const string OperationsExtensionPointPath = "/Warehouse/AdvancedOperations/OperationPageCreator";

    public const string SPACE = " ";
    public const string PARENTHESIS_RIGHT = ")";
    public const string POINTS = "...";

    /// <summary>The image of the advanced operations pages' questions.</summary>
    public const string ApplicationNameShort = "MineLor";
    public const string IconPurchase = "Icons.Purchase32.png";
    /// <summary>The help topic of the purchase order page.</summary>
    public const string PurchaseOrder = "PurchaseOrder";
    /// <summary>The restriction of the sale returns (the main menu's item).</summary>
    public const string SaleReturnOperation = "mnuOperRefund";
    /// <summary>The marks a value is put between in a hotel program's configuration file.</summary>
    public const string TagStartCharacter = "[";
    public const string TagEndCharacter = "]";
}

/// <summary>The picture effects of a TV screen beside the slide show's own.</summary>
public enum ImageTvEffect
{
    None
}
