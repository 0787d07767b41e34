/*
 * Kinds of booking; NotSet is 0 and is therefore the default.
 */
namespace Warehouse.Business.Resv
{
    public enum BookingKind
    {
        NotSet = 0,
        Appointment = 1,
        ClassEnrollment = 2,
        Stay = 3,
        Locker = 4
    }
}
