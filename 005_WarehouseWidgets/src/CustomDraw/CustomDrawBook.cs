/*
 * Non-generic CustomDrawBook whose pages are CustomDrawBookPage; its arguments go straight to the
 * generic base.
 */
namespace Warehouse.Widgets.CustomDraw
{
    public class CustomDrawBook : CustomDrawBook<CustomDrawBookPage>
    {
        public CustomDrawBook(LayoutBase parent, bool enableContentScroll = false) : base(parent, enableContentScroll)
        {
        }
    }
}
