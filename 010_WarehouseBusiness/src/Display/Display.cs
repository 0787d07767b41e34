/*
 * Modes and tones for the customer screen. Off and Info are 0, so they are the defaults.
 */
namespace Warehouse.Business.Display
{
    public enum CustomerScreenMode
    {
        Off = 0,
        Idle = 1,
        Order = 2,
        Total = 3,
        Paid = 4,
        Message = 5
    }

    public enum CustomerScreenTone
    {
        Info = 0,
        Ok = 1,
        Warning = 2,
        Danger = 3
    }
}
