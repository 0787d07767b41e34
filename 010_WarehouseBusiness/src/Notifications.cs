/// <summary>
/// Notification priority, declared outside any namespace like the type below. Read is -1, so it
/// sorts below Low when priorities are compared by number.
/// </summary>
public enum NotificationPriority
{
    Read = -1,
    Low = 0,
    Medium = 1,
    High = 2
}

/// <summary>
/// Topics are numbered from 1, so 0 names none.
/// </summary>
public enum NotificationTypeKey
{
    Inventory = 1,
    Sales = 2,
    Cash = 3,
    Operations = 4,
    Purchases = 5,
    System = 6,
    Crm = 7,
    Reservations = 8,
    Contracts = 9
}
