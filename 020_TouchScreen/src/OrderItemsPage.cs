/*
 * Book page that holds a grid of touch-screen buttons and updates them from the current restaurant
 * order. ApplyOrder gives every button the order, its price group and its root location, then sets
 * text or sensitivity by button type. ApplyNotes and SetItemsSensitive each repeat a narrower part
 * of that work. The grid is supplied through SetItemGrid and must be set before any update, draw
 * or Dispose call, because those calls use it directly.
 */
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;

internal sealed class OrderItemsPage : Warehouse.Widgets.CustomDraw.CustomDrawBookPage
{
    private readonly long? _LocationId;
    /// <summary>
    /// Lock flag that is read by IsLocked and written by SetLocked; nothing else in this class
    /// reads it.
    /// </summary>
    private bool _SupportsStopService;
    private CustomDrawGridLayout<TouchScreenEntityButton, Entity> _monitoringLayout;

    public OrderItemsPage(object tag, string titleLabel, long? locationId, bool forcedEnabled) : base(tag, titleLabel)
    {
        _LocationId = locationId;
    }

    public long? GetContextId()
    {
        return _LocationId;
    }

    public bool IsLocked()
    {
        return _SupportsStopService;
    }

    public void SetLocked(bool value)
    {
        _SupportsStopService = value;
    }

    public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GetItemGrid()
    {
        return _monitoringLayout;
    }

    public void SetItemGrid(CustomDrawGridLayout<TouchScreenEntityButton, Entity> value)
    {
        _monitoringLayout = value;
    }

    public void ApplyOrder(RestaurantOrder order, bool isBalanceValid)
    {
        if (order == null)
            return;

        // Buttons get the root of the order's location rather than the order's own location.
        long? rootLocationId = Entity.GetRootLocation(order.LocationId);
        Warehouse.Business.Entities.PriceGroup priceGroup = order.GetPriceGroup();

        foreach (TouchScreenEntityButton item in GetItemGrid().Entities.OfType<TouchScreenEntityButton>())
        {
            item.Operation = order;
            item.PriceGroup = priceGroup;
            item.LocationId = rootLocationId;

            // Only these type strings get per-type handling; other buttons just receive the order,
            // price group and location.
            if (item.Type == "divNote")
                item.SetNameText(order.Note);
            else if (item.Type == "btnService")
                item.Sensitive = isBalanceValid;
            else if (item.Type == "btnGrantLocation")
                item.RefreshBalance(isBalanceValid);
            else if (item.Type == "btnPayer")
            {
                // Both the eligibility and the discount text come from whichever loyalty provider
                // is active at the time of the call.
                item.Sensitive = LoyaltyProvider.GetActive().IsEligible(order);
                item.SetNameText(LoyaltyProvider.GetActive().GetDiscountText(order));
            }
            else if (item.Type == "btnCubt")
                item.Sensitive = BusinessDomain.RestrictionTree.HasAccess(InterventionAuthorization.TransferItemsPermissionCode);
        }
    }

    public void ApplyNotes(RestaurantOrder order)
    {
        if (order == null)
            return;

        foreach (TouchScreenEntityButton item in GetItemGrid().Entities.OfType<TouchScreenEntityButton>().Where(ii => ii.Type == "divNote"))
        {
            item.SetNameText(order.Note);
        }
    }

    public void SetItemsSensitive(bool sensitive)
    {
        // Mirrors the btnService and btnGrantLocation branches of ApplyOrder, so a balance change
        // can be shown without reapplying the whole order.
        foreach (TouchScreenEntityButton item in GetItemGrid().Entities.OfType<TouchScreenEntityButton>())
        {
            if (item.Type == "btnService")
                item.Sensitive = sensitive;
            else if (item.Type == "btnGrantLocation")
                item.RefreshBalance(sensitive);
        }
    }

    protected override void RecalculateWindowSizes(CustomDrawContext ctx)
    {
        base.RecalculateWindowSizes(ctx);
        // The grid takes the page's whole allocation after the base recalculation, so it is drawn
        // at the page size.
        GetItemGrid().Allocation = Allocation;
    }

    public override void OnDraw(CustomDrawContext ctx)
    {
        if (recalculateWindowSizesRequested)
            RecalculateWindowSizes(ctx);

        GetItemGrid().OnDraw(ctx);
    }

    public override void Dispose()
    {
        base.Dispose();

        // Buttons are disposed after the base page; the grid itself is not disposed here.
        foreach (TouchScreenEntityButton item in GetItemGrid().Entities.OfType<TouchScreenEntityButton>())
        {
            item.Dispose();
        }
    }
}
