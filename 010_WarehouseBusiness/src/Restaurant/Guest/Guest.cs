/*
 * Enumerations for guest requests: their kind, numbered from 1 with no 0, and their state, which
 * defaults to Pending at 0.
 */
namespace Warehouse.Business.Restaurant.Guest
{
    public enum GuestRequestKind
    {
        Call = 1,
        Bill = 2,
        Order = 3,
        Payment = 4,
        Online = 5
    }

    public enum GuestRequestState
    {
        Pending = 0,
        Handled = 1,
        Rejected = 2,
        Withdrawn = 3,
        Expired = 4
    }
}
