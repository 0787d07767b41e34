namespace Warehouse.Business.Hr;

using System;
using Warehouse.Data;
using Warehouse.Data.Model;

/// <summary>
/// One employee's worked time on one calendar day — a summary row: one row per employee per day,
/// worked hours as a number.
/// </summary>
public class Attendance
{
    /// <summary>
    /// An Id of -1 marks a row not yet saved.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.AttendanceId)]
    public long Id { get => id; set => id = value; }

    /// <summary>The employee this row is for.</summary>
    [DbColumn(DataField.AttendanceEmployeeId)]
    public long EmployeeId { get; set; }

    /// <summary>
    /// The calendar day — a date-only value, no time-of-day. Defaults to today.
    /// </summary>
    [DbColumn(DataField.AttendanceDate)]
    public DateTime Date { get; set; } = DateTime.Today;

    /// <summary>Attendance status for the day. Defaults to <see cref="AttendanceStatus.Present"/>.</summary>
    [DbColumn(DataField.AttendanceStatus)]
    public AttendanceStatus Status { get; set; } = AttendanceStatus.Present;

    /// <summary>
    /// Worked hours that day. Not minutes.
    /// </summary>
    [DbColumn(DataField.AttendanceHours)]
    public double Hours { get; set; }

    /// <summary>
    /// Confirmed overtime hours that day.
    /// </summary>
    [DbColumn(DataField.AttendanceOvertimeHours)]
    public double OvertimeHours { get; set; }

    [DbColumn(DataField.AttendanceNote, 1000)]
    public string? Note { get; set; }

    /// <summary>
    /// How this row came to be — see <see cref="AttendanceOrigin"/>.
    /// </summary>
    [DbColumn(DataField.AttendanceOrigin)]
    public AttendanceOrigin Origin { get; set; }

    /// <summary>
    /// Whether the day was recorded as open. Defaults to <c>false</c>.
    /// </summary>
    [DbColumn(DataField.AttendanceOpenDay)]
    public bool OpenDay { get; set; }

    /// <summary>
    /// Minutes the clock-in was late past the employee's shift start plus tolerance —
    /// see <see cref="Hr.Shift.LateBy"/>.
    /// </summary>
    [DbColumn(DataField.AttendanceDaysLate)]
    public int MinutesLate { get; set; }

    /// <summary>
    /// The hours above the shift's expectation proposed as overtime, held apart from
    /// <see cref="OvertimeHours"/> until a control confirms it.
    /// </summary>
    [DbColumn(DataField.AttendanceOvertimeProposed)]
    public double ProposedOvertimeHours { get; set; }

    /// <summary>
    /// The individual clock-in/clock-out segments behind this day's <see cref="Hours"/>, each
    /// stored as a local <c>HH:mm</c> wall-clock time, alongside the unchanged <see cref="Hours"/>.
    /// </summary>
    [DbColumn(DataField.AttendanceMorningIn, 5)]
    public string? MorningIn { get; set; }

    [DbColumn(DataField.AttendanceMorningOut, 5)]
    public string? MorningOut { get; set; }

    [DbColumn(DataField.AttendanceAfternoonIn, 5)]
    public string? AfternoonIn { get; set; }

    [DbColumn(DataField.AttendanceAfternoonOut, 5)]
    public string? AfternoonOut { get; set; }

    [DbColumn(DataField.AttendanceOvertimeIn, 5)]
    public string? OvertimeIn { get; set; }

    [DbColumn(DataField.AttendanceOvertimeOut, 5)]
    public string? OvertimeOut { get; set; }

    /// <summary>
    /// True when at least one of the six slots is populated — a real clock-derived day.
    /// </summary>
    public bool HasClockTimes => !string.IsNullOrWhiteSpace(MorningIn) || !string.IsNullOrWhiteSpace(MorningOut)
                              || !string.IsNullOrWhiteSpace(AfternoonIn) || !string.IsNullOrWhiteSpace(AfternoonOut)
                              || !string.IsNullOrWhiteSpace(OvertimeIn) || !string.IsNullOrWhiteSpace(OvertimeOut);

    /// <summary>
    /// The data provider chooses between insert and update for this row.
    /// </summary>
    public Attendance CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateHrAttendance(this);
        return this;
    }

    /// <summary>The one row <paramref name="date"/> has for this employee — or <c>null</c> when no such row exists.</summary>
    public static Attendance? GetForDay(long employeeId, DateTime date)
        => BusinessDomain.DataAccessProvider.GetHrAttendanceRow<Attendance>(employeeId, date);

    /// <summary>
    /// Attendance rows within the inclusive date range <c>[<paramref name="dateFrom"/>,
    /// <paramref name="dateTo"/>]</c>.
    /// </summary>
    public static LazyListModel<Attendance> Get(DateTime dateFrom, DateTime dateTo)
        => BusinessDomain.DataAccessProvider.GetHrAttendance<Attendance>(dateFrom, dateTo);

    /// <summary>
    /// Per-employee actual/overtime totals across the inclusive date range — one
    /// <see cref="ObjectsContainer{K, V0, V1}"/> per employee, <c>Value0</c> = summed actual
    /// hours, <c>Value1</c> = summed overtime hours.
    /// </summary>
    public static LazyListModel<ObjectsContainer<long, double, double>> GetTotals(DateTime dateFrom, DateTime dateTo)
        => BusinessDomain.DataAccessProvider.GetHrAttendanceTotals(dateFrom, dateTo);

    /// <summary>Deletes an attendance row.</summary>
    public static void Delete(long id)
        => BusinessDomain.DataAccessProvider.DeleteHrAttendance(id);
}
