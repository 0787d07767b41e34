namespace Warehouse.Data.Utils;

public static partial class Constants
{
    /// <summary>The help topic of the dashboard's dialogs.</summary>
    public const string HELP_DASHBOARD = "Dashboard";
    /// <summary>The root widget of the dashboard's report chooser layout.</summary>
    public const string FORM_NAME = "dlgChooseReport";
}
