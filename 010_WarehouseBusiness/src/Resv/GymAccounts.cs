using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Resv;

/// <summary>
/// What the members and guests are charged.
/// </summary>
public static class GymAccounts
{
    /// <summary>The price of the item for the partner: at the partner's price group.</summary>
    public static double PriceFor(Item item, Partner partner)
    {
        return item.GetPriceGroupPrice(Operation.GetPriceGroup(partner.PriceGroup, PriceGroup.RetailPrice), true, partner.Id, 0);
    }
}
