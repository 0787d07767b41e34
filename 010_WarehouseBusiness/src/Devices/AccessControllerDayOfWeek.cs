namespace Warehouse.Business.Devices
{
    /// <summary>The days of an access controller's time schedule, holidays as a day of their own.</summary>
    public enum AccessControllerDayOfWeek
    {
        Mon,
        Tue,
        Wed,
        Thu,
        Fri,
        Sat,
        Sun,
        Hol
    }
}
