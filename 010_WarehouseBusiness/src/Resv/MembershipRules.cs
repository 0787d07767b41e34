/*
 * Declares enumerations for membership periods and states, pass and member status, resource kinds
 * and room cleaning; four start their values at one.
 */
namespace Warehouse.Business.Resv;

public enum MembershipPeriodicity { Monthly = 1, Weekly = 2, Quarterly = 3, Yearly = 4 }
public enum MembershipStatus { Active = 1, Suspended = 2, Ended = 3 }
public enum PassStatus { Active = 1, UsedUp = 2, Expired = 3 }
public enum MemberStatusKind { None, Current, Overdue, Frozen, PassOnly }

public enum ResourceKind { Generic, Room, Staff, ClassArea, HotelRoom, Locker }

public enum RoomCleanState { Clean = 1, Dirty = 2, Cleaning = 3 }
