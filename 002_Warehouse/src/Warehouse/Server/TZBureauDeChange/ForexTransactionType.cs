/*
 * Separates selling from buying in a currency exchange; Selling is the default zero value.
 */
namespace Warehouse.Server.TZBureauDeChange
{
    public enum ForexTransactionType
    {
        Selling,
        Buying
    }
}
