using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv;

/// <summary>
/// A member's paid membership of one kind (its item): paid up to <see cref="PaidThrough"/> and
/// renewed one period at a time.
/// </summary>
public class Membership
{
    [DbColumn("Id")]
    public long Id { get; set; } = -1;
    [DbColumn("PartnerId")]
    public long PartnerId { get; set; }
    [DbColumn("ItemId")]
    public long ItemId { get; set; }
    [DbColumn("Periodicity")]
    public MembershipPeriodicity Periodicity { get; set; } = MembershipPeriodicity.Monthly;
    [DbColumn("StartDate")]
    public DateTime StartDate { get; set; }
    [DbColumn("PaidThrough")]
    public DateTime PaidThrough { get; set; }
    [DbColumn("Status")]
    public MembershipStatus Status { get; set; } = MembershipStatus.Active;
    [DbColumn("Note")]
    public string Note { get; set; }
    [DbColumn("UserId")]
    public long UserId { get; set; }
    [DbColumn("CreatedAt")]
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    /// <summary>The day the membership was frozen; null unless it is suspended.</summary>
    [DbColumn("FrozenAt")]
    public DateTime? FrozenAt { get; set; }

    /// <summary>Active and paid up to the day or later.</summary>
    public bool IsCurrent(DateTime asOf) => Status == MembershipStatus.Active && PaidThrough.Date >= asOf.Date;

    /// <summary>Whole days an active membership is past its paid time on the day; 0 when it is not.</summary>
    public int DaysOverdue(DateTime asOf) =>
        Status == MembershipStatus.Active && PaidThrough.Date < asOf.Date ? (int) (asOf.Date - PaidThrough.Date).TotalDays : 0;

    /// <summary>The end of one more period after the basis.</summary>
    public DateTime NextPeriodEnd(DateTime basis)
    {
        switch (Periodicity)
        {
            case MembershipPeriodicity.Weekly:
                return basis.AddDays(7);
            case MembershipPeriodicity.Quarterly:
                return basis.AddMonths(3);
            case MembershipPeriodicity.Yearly:
                return basis.AddYears(1);
            default:
                return basis.AddMonths(1);
        }
    }

    public Membership CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateResvMembership(this);
        return this;
    }

    public static LazyListModel<Membership> GetAll() => BusinessDomain.DataAccessProvider.GetAllResvMemberships<Membership>();
}

/// <summary>A number of sessions bought at once, used one visit at a time until they run out or expire.</summary>
public class SessionPass
{
    [DbColumn("Id")]
    public long Id { get; set; } = -1;
    [DbColumn("PartnerId")]
    public long PartnerId { get; set; }
    [DbColumn("ItemId")]
    public long ItemId { get; set; }
    [DbColumn("TotalSessions")]
    public int TotalSessions { get; set; }
    [DbColumn("UsedSessions")]
    public int UsedSessions { get; set; }
    [DbColumn("PurchasedAt")]
    public DateTime PurchasedAt { get; set; } = DateTime.Now;
    [DbColumn("ExpiresAt")]
    public DateTime? ExpiresAt { get; set; }
    [DbColumn("Status")]
    public PassStatus Status { get; set; } = PassStatus.Active;
    /// <summary>The sale that charged the pass; null when it was not charged.</summary>
    [DbColumn("SaleId")]
    public long? SaleId { get; set; }
    [DbColumn("UserId")]
    public long UserId { get; set; }
    [DbColumn("Note")]
    public string Note { get; set; }

    public int Remaining => Math.Max(0, TotalSessions - UsedSessions);

    /// <summary>Active, with sessions left and not expired on the day.</summary>
    public bool IsUsable(DateTime asOf) =>
        Status == PassStatus.Active && Remaining > 0 && (ExpiresAt == null || ExpiresAt.Value.Date >= asOf.Date);

    public SessionPass CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateResvPass(this);
        return this;
    }

    public static LazyListModel<SessionPass> GetAll() => BusinessDomain.DataAccessProvider.GetAllResvPasses<SessionPass>();
}

/// <summary>A class held every week on one day, at one time, in one area (the resource).</summary>
public class ClassSchedule
{
    [DbColumn("Id")]
    public long Id { get; set; } = -1;
    [DbColumn("ResourceId")]
    public long ResourceId { get; set; }
    [DbColumn("ItemId")]
    public long ItemId { get; set; }
    /// <summary>The day of the week, as <see cref="System.DayOfWeek"/> numbers it.</summary>
    [DbColumn("DayOfWeek")]
    public int DayOfWeek { get; set; }
    /// <summary>Minutes after midnight the class starts.</summary>
    [DbColumn("StartMinutes")]
    public int StartMinutes { get; set; }
    [DbColumn("DurationMinutes")]
    public int DurationMinutes { get; set; } = 60;
    [DbColumn("IsActive")]
    public bool IsActive { get; set; } = true;

    public ClassSchedule CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateResvClassSchedule(this);
        return this;
    }

    public static LazyListModel<ClassSchedule> GetAll() => BusinessDomain.DataAccessProvider.GetAllResvClassSchedules<ClassSchedule>();

    public static void Delete(long id) => BusinessDomain.DataAccessProvider.DeleteResvClassSchedule(id);
}

/// <summary>
/// One movement of a member through the door: an entry, or an exit when the note is "out". The
/// membership it was made on is kept when there is one.
/// </summary>
public class CheckIn
{
    [DbColumn("Id")]
    public long Id { get; set; } = -1;
    [DbColumn("PartnerId")]
    public long PartnerId { get; set; }
    [DbColumn("MembershipId")]
    public long? MembershipId { get; set; }
    [DbColumn("At")]
    public DateTime At { get; set; } = DateTime.Now;
    [DbColumn("UserId")]
    public long UserId { get; set; }
    [DbColumn("Note")]
    public string Note { get; set; }

    public CheckIn CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateResvCheckIn(this);
        return this;
    }

    /// <summary>The movements from the start of one day to the start of the other.</summary>
    public static LazyListModel<CheckIn> GetInRange(DateTime from, DateTime to) =>
        BusinessDomain.DataAccessProvider.GetResvCheckIns<CheckIn>(from, to);
}
