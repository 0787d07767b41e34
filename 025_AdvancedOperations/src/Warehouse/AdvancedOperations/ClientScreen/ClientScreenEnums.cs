/*
 * Defines client screen options: target monitor, light or dark theme, and the view shown.
 */
namespace Warehouse.AdvancedOperations.ClientScreen
{
    public enum ClientScreenDisplayPosition
    {
        None, FirstOtherMonitor, SpecifiedMonitor
    }

    public enum ClientScreenLightMode
    {
        Light, Dark
    }

    public enum ClientScreenViewMode
    {
        ClientOrder, OrderStatuses
    }
}
