using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business
{
    /// <summary>
    /// Puts a chosen serial/batch on an order line, if that lot still has the
    /// line's quantity at the location.
    /// </summary>
    public static class ChosenLot
    {
        /// <returns>False if the lot is no longer there or no longer has the quantity -
        /// the caller asks for choosing the lots again.</returns>
        public static bool TryAssign(OperationDetail detail, long locationId, long lotId)
        {
            // Only lots that are currently available at the location are looked at, so a lot that
            // has been used up since it was chosen is not found.
            var lot = Lot.GetAvailable(detail.ItemId, locationId).FirstOrDefault(l => l.ID == lotId);

            // The tolerance of 1e-7 lets a lot whose remaining quantity is equal except for
            // floating-point rounding still cover the line, for example 0.29999999 against 0.3.
            if (lot is null || lot.AvailableQuantity + 0.0000001 < detail.Quantity)
                return false;

            // The lot is applied only after the check, so on a false result the line is left
            // unchanged.
            detail.LotEvaluate(lot);

            return true;
        }
    }
}
