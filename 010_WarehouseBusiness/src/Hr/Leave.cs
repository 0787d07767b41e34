namespace Warehouse.Business.Hr;

using System;
using Warehouse.Data;
using Warehouse.Data.Model;

/// <summary>
/// One leave an employee took.
/// <para>
/// <see cref="DateFrom"/>/<see cref="DateTo"/> are inclusive calendar days. A computed count of
/// <see cref="Leave.DaysWithin(DateTime, DateTime)"/> only ever uses the date part of either bound —
/// hours are not tracked on a leave.
/// </para>
/// </summary>
public class Leave
{
    /// <summary>
    /// An Id of -1 marks a leave not yet saved.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.LeaveId)]
    public long Id { get => id; set => id = value; }

    /// <summary>The employee the leave is recorded against.</summary>
    [DbColumn(DataField.LeaveEmployeeId)]
    public long EmployeeId { get; set; }

    /// <summary>
    /// The leave type — see <see cref="Hr.LeaveType"/>.
    /// </summary>
    [DbColumn(DataField.LeaveTypeId)]
    public long LeaveTypeId { get; set; }

    /// <summary>First day of the leave (inclusive). Defaults to today.</summary>
    [DbColumn(DataField.LeaveDateFrom)]
    public DateTime DateFrom { get; set; } = DateTime.Today;

    /// <summary>Last day of the leave (inclusive). Defaults to today.</summary>
    [DbColumn(DataField.LeaveDateTo)]
    public DateTime DateTo { get; set; } = DateTime.Today;

    /// <summary>The stored day count. See <see cref="DaysWithin(DateTime, DateTime)"/>.</summary>
    [DbColumn(DataField.LeaveDays)]
    public double Days { get; set; }

    /// <summary>Approval status — see <see cref="LeaveStatus"/>.</summary>
    [DbColumn(DataField.LeaveStatus)]
    public LeaveStatus Status { get; set; }

    [DbColumn(DataField.LeaveNote, 1000)]
    public string? Note { get; set; }

    /// <summary>
    /// Calendar days this leave falls on inside the inclusive range
    /// <c>[<paramref name="rangeFrom"/>, <paramref name="rangeTo"/>]</c>, computed from the dates
    /// — not <see cref="Days"/>. Returns 0 when there is no overlap at all.
    /// </summary>
    public int DaysWithin(DateTime rangeFrom, DateTime rangeTo)
    {
        // The overlap starts at the later of the two start dates and ends at the earlier of the
        // two end dates.
        DateTime from = DateFrom.Date > rangeFrom.Date ? DateFrom.Date : rangeFrom.Date;
        DateTime to = DateTo.Date < rangeTo.Date ? DateTo.Date : rangeTo.Date;
        // Both ends count, e.g. a leave of the 3rd to the 5th inside a range of the 1st to the 4th
        // gives 2 days.
        return to < from ? 0 : (int)(to - from).TotalDays + 1;
    }

    public Leave CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateHrLeave(this);
        return this;
    }

    /// <summary>Every leave on record.</summary>
    public static LazyListModel<Leave> GetAll()
        => BusinessDomain.DataAccessProvider.GetAllHrLeave<Leave>();

    /// <summary>
    /// Leaves whose range overlaps <c>[<paramref name="dateFrom"/>,
    /// <paramref name="dateTo"/>]</c>.
    /// </summary>
    public static LazyListModel<Leave> GetOverlapping(DateTime dateFrom, DateTime dateTo)
        => BusinessDomain.DataAccessProvider.GetHrLeaveOverlapping<Leave>(dateFrom, dateTo);

    /// <summary>Deletes a leave.</summary>
    public static void Delete(long id)
        => BusinessDomain.DataAccessProvider.DeleteHrLeave(id);
}
