/*
 * Describes a frozen item-grid page for custom drawing. The page's panel position picks the axis:
 * frozen and unfrozen weights are the two grids' heights for top or bottom panels, and their
 * widths otherwise.
 */
using Warehouse.Business;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Business.Geometry;

internal sealed class PanelFrozenPageDescription : CustomDrawFrozenPageDescription<OrderItemsPage>
{
	public PanelFrozenPageDescription(OrderItemsPage page, OrderItemsPage otherPage)
	{
		Page = page;
		Position = page.GetItemGrid().PanelSettings.Position;
		if (Position == WidgetPosition.Top || Position == WidgetPosition.Bottom) {
			FrozenWeight = page.GetItemGrid().Height;
			UnfrozenWeight = otherPage.GetItemGrid().Height;
			return;
		}

		FrozenWeight = page.GetItemGrid().Width;
		UnfrozenWeight = otherPage.GetItemGrid().Width;
	}
}
