namespace Warehouse.Dashboard
{
    internal sealed partial class DashboardPage
    {
        /// <summary>
        /// The tabs of the actions notebook (nbkActions); the values are its page indexes 0..3.
        /// </summary>
        private enum PageTab
        {
            GeneralView,
            PanelsView,
            PanelsEdit,
            GridEdit
        }

        /// <summary>
        /// What a click on the grid does, set by the toggle buttons of the panels edit tab.
        /// </summary>
        private enum EditMode
        {
            None,
            AddPanel,
            RemovePanel,
            MovePanel,
            ResizePanel,
            EditPanel,
            ViewPanel
        }
    }
}
