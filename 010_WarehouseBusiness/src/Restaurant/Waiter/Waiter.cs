/*
 * Waiter line states are lowercase string constants compared as text, while the ordering mode is
 * an enum that defaults to Individual at 0.
 */
namespace Warehouse.Business.Restaurant.Waiter
{
    public static class WaiterLineState
    {
        public const string Sent = "sent";
        public const string Ready = "ready";
    }

    public enum WaiterOrderingMode
    {
        Individual = 0,
        Combined = 1,
        Limited = 2
    }
}
