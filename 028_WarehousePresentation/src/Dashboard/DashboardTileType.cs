using Warehouse.Business.Reporting;

namespace Warehouse.Presentation.Dashboard
{
    /// <summary>
    /// What a dashboard tile contains.
    /// </summary>
    public enum DashboardTileType
    {
        /// <summary>
        /// A report.
        /// </summary>
        Report,
        /// <summary>
        /// A shortcut to any command of the menu.
        /// </summary>
        Shortcut
    }
}
