/*
 * Enumerations for procurement: how landed cost is spread, and the match status of order, receipt
 * and invoice. Value and Matched are 0 and are the defaults.
 */
namespace Warehouse.Business.Procurement
{
    public enum LandedCostBasis
    {
        Value = 0,
        Quantity = 1,
        Weight = 2,
        Volume = 3
    }

    public enum MatchStatus
    {
        Matched = 0,
        NotReceived = 1,
        NotInvoiced = 2,
        QuantityVariance = 3,
        PriceVariance = 4,
        Approved = 5
    }
}
