using Mono.Addins;
using Warehouse.Presentation;
using Warehouse.ReportDesigner;

/// <summary>
/// Registers this class at the menu extension path the main window presentation loads.
/// </summary>
[Extension("/Warehouse/Presentation/Menu")]
internal sealed class ReportDesignerMenuExtension : IMenuLauncher
{
    public void Initialize(FrmMain mainWindow)
    {
        // Only the view menu call receives the main window instance.
        MenuIntegration.ExtendViewMenu(mainWindow);
        MenuIntegration.ExtendWindowMenu();
        // The database was connected before the main window was made, so the reports menu the
        // start-up launcher builds at each connection is built here the first time.
        MenuIntegration.ReinitializeReportsStructure();
    }
}
