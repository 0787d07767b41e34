/*
 * Page book of order-item pages that passes sensitivity, the applied order and item sensitivity to
 * the current page and to every visible frozen page.
 */
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw;

internal sealed class FrozenPageBook : CustomDrawBook<OrderItemsPage>
{
	public FrozenPageBook(object container, bool managed)
		: base(container, managed)
	{
	}

	public override bool Sensitive
	{
		set
		{
			// The base widget is updated first, then each page is set directly, so frozen pages
			// follow the book even though they are not the current page.
			var newValue = value;
			base.Sensitive = newValue;
			if (CurrentPage != null)
			{
				CurrentPage.Sensitive = newValue;
			}

			VisibleFrozenPages.ForEach(page => page.Page.Sensitive = newValue);
		}

		get
		{
			return base.Sensitive;
		}
	}

	public void SetOrderOnPages(RestaurantOrder order, bool instant)
	{
		CurrentPage?.ApplyOrder(order, instant);
		VisibleFrozenPages.ForEach(p => p.Page.ApplyOrder(order, instant));
	}

	public void SetPagesFlag(bool instant)
	{
		CurrentPage?.SetItemsSensitive(instant);
		VisibleFrozenPages.ForEach(p => p.Page.SetItemsSensitive(instant));
	}
}
