using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

internal sealed partial class PeriodCloser
{
    /// <summary>
    /// Puts back, at the closing date, the stock the deletes took from each location: one stock
    /// taking per location whose lines are the differences DeleteTransfers left in Value5 (a
    /// positive one brings the quantity in, a negative one takes it out) at the line's price, in
    /// its lot when lots are used.
    /// </summary>
    void MakeBalanceOperations(bool useLots, List<ObjectsContainer<long, long, double, double, double, long, string>> operationItemAvailability, long[] locationIds)
    {
        var user = _fromLocalDbToTrafficStudio ? 1 : -100;
        foreach (var locationId in locationIds)
        {
            var differences = operationItemAvailability.Where(operation => operation.Value1 == locationId && !Number.IsZero(operation.Value5)).ToList();
            if (differences.Count == 0) continue;

            var stockTaking = new StockTakingOperation { LocationId = locationId, Date = _date, UserId = user, LoggedUserId = user };
            foreach (var difference in differences)
            {
                var detail = stockTaking.AddNewDetail();
                detail.ItemId = difference.Value2;
                detail.PriceIn = difference.Value3;
                detail.EnteredQuantity = difference.Value5;
                if (useLots)
                {
                    detail.LotId = difference.Value6;
                    detail.Lot = difference.Value7;
                }
            }
            stockTaking.Commit();
        }
    }
}
