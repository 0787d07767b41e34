using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

static class OperationRules
{
    public static bool IsDetailFilteredOut(OperationDetail item, OperationProperty source, WbpOperationBase wbp, long locId)
    {
        // With lot management on, no detail is filtered out.
        if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
        {
            return false;
        }

        // Lines with a non-negative DetailId are always kept; only negative ids go through the
        // source and location checks below.
        if (item.DetailId >= 0)
            return false;
        // A line with no source property is filtered out.
        if (source == null)
            return true;

        // A null wbp or operation gives location -1.
        var wbpLoc = GetOperationLocationId(wbp?.Operation);

        // Kept only when the item matches the source value and locId equals the operation's
        // location.
        if (source.IntValue == item.ItemId && locId == wbpLoc)
            return false;

        return true;
    }

    /// <summary>
    /// The lot of the line among those the operation's (source) location holds of its item, else
    /// the oldest of them; <paramref name="locationId"/> is that location.
    /// </summary>
    public static Lot GetLot(OperationDetail item, Operation operation, out long locationId)
    {
        locationId = GetOperationLocationId(operation);
        List<Lot> lots = Lot.GetAvailable(item.ItemId, locationId);
        return lots.FirstOrDefault(l => l.ID == item.LotId) ?? lots.FirstOrDefault();
    }

    public static long GetOperationLocationId(Operation operation)
    {
        // For a transfer the source location counts. Otherwise the operation's LocationId is used,
        // and -1 when there is no operation.
        return (operation as Transfer)?.SourceLocationId ?? (operation?.LocationId ?? - 1);
    }
}
