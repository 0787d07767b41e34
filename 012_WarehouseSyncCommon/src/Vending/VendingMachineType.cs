/*
 * Lists vending machine models, numbered upward from zero, ZanussiFSE600 first.
 */
namespace Warehouse.Sync.Common.Vending
{
    public enum VendingMachineType
    {
        ZanussiFSE600 = 0,
        ZanussiVeneziaLX,
        ZanussiVenezia,
        ZanussiBrio,
        ZanussiZenith
    }
}
