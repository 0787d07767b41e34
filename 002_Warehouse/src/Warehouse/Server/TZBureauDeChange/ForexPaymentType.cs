/*
 * Lists the payment forms for a currency exchange; Cash is the default zero value.
 */
namespace Warehouse.Server.TZBureauDeChange
{
    public enum ForexPaymentType
    {
        Cash,
        Check,
        Card,
        TravelerCheck,
        Other
    }
}
