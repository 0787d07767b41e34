/*
 * Lists fiscal device types; its single member, IncotexFVCKL, holds zero.
 */
namespace Warehouse.Sync.Common.Vending
{
    public enum FiscalDeviceType
    {
        IncotexFVCKL = 0,
    }
}
