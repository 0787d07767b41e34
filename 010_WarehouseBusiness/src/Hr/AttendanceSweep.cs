namespace Warehouse.Business.Hr;

using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Approvals;
using Warehouse.Data;

/// <summary>
/// The day-by-day gap sweep: a shift day that arrived with nothing against it becomes an absent
/// row, and a row with proposed overtime becomes an approval request until a control confirms it.
/// </summary>
public static class AttendanceSweep
{
    /// <summary>
    /// Sweeps the inclusive date range <paramref name="from"/>..<paramref name="to"/>: settles
    /// the overtime proposals of the range's rows, then writes one <see cref="Attendance"/> row
    /// per gap. <paramref name="userId"/> attributes any overtime request this run opens.
    /// </summary>
    public static void Run(DateTime from, DateTime to, long userId)
    {
        // Rows are read before the absences are written, so overtime settling never sees rows this
        // run creates.
        var rows = Attendance.Get(from, to).ToList();
        var employees = Employee.GetAll().ToList();

        // Overtime is settled first, then the absence rows are written.
        SettleProposedOvertime(rows, employees, userId);
        MaterializeAbsences(from, to, rows, employees);
    }

    /// <summary>
    /// Opens an overtime approval request for every computed row whose
    /// <see cref="Attendance.ProposedOvertimeHours"/> is positive and which has no overtime yet,
    /// and adopts the approved amount once a control has approved it. When no request could be
    /// opened, the proposal is taken over as is.
    /// </summary>
    private static void SettleProposedOvertime(List<Attendance> rows, List<Employee> employees, long userId)
    {
        var approvals = new ApprovalService();

        // Only computed rows still without overtime qualify, so confirmed or hand-entered overtime
        // is never overwritten.
        foreach (var row in rows.Where(r => r.Origin == AttendanceOrigin.Computed
                                         && r.ProposedOvertimeHours > 0 && r.OvertimeHours <= 0))
        {
            // An existing request for the row means one is already open or decided; a second is
            // never made.
            var record = BusinessDomain.DataAccessProvider.GetApprovalInstance("Overtime", row.Id);

            if (record == null)
            {
                string name = employees.FirstOrDefault(e => e.Id == row.EmployeeId)?.FullName ?? string.Empty;
                record = approvals.Request("Overtime", row.Id,
                    string.Format(Translator.GetString("Overtime for {0} on {1}: {2} h"),
                        name, row.Date.ToString("yyyy-MM-dd"), row.ProposedOvertimeHours),
                    row.ProposedOvertimeHours, userId);

                // If no request could be opened, the proposed hours are taken as overtime so they
                // are not held back.
                if (record == null)
                {
                    row.OvertimeHours = row.ProposedOvertimeHours;
                    row.CommitChanges();
                }

                // A request opened in this run is not decided yet, so this row is looked at again
                // on a later run.
                continue;
            }

            if (record.Status == ApprovalStatus.Approved)
            {
                // Approved hours are rounded to two decimals, e.g. 1.236 becomes 1.24.
                row.OvertimeHours = Math.Round(record.Amount, 2);
                row.CommitChanges();
            }
            // Any other status leaves the row untouched.
        }
    }

    /// <summary>
    /// Writes an <see cref="AttendanceStatus.Absent"/> row per shift day in the window with no
    /// row and no punch, unless the employee was on approved leave that day. The sweep extends
    /// only to yesterday.
    /// </summary>
    private static void MaterializeAbsences(DateTime from, DateTime to, List<Attendance> rows, List<Employee> employees)
    {
        DateTime yesterday = BusinessDomain.Now.Date.AddDays(-1);
        // The sweep stops at yesterday, so today and any future day never gets an absent row.
        DateTime through = to.Date < yesterday ? to.Date : yesterday;
        if (through < from.Date) return;

        var candidates = employees
            .Where(e => e.IsActive && e.ShiftId.HasValue)
            .ToList();
        if (candidates.Count == 0) return;

        var shifts = Shift.GetAll().ToDictionary(s => s.Id);

        // Existing rows are matched on employee and date-only day, so a row of any status blocks
        // an absence.
        var tickets = rows.Select(r => (r.EmployeeId, r.Date.Date)).ToHashSet();
        // Punches from the range's first day to the end of the last swept day.
        var punches = Punch.Get(from.Date, through.AddDays(1).AddSeconds(-1))
                          .Select(p => (p.EmployeeId, p.Moment.Date)).ToHashSet();
        var leaves = Leave.GetOverlapping(from.Date, through).Where(l => l.Status == LeaveStatus.Approved).ToList();

        foreach (var employee in candidates)
        {
            // An employee whose shift is missing or inactive is skipped for the whole range.
            var shift = shifts.TryGetValue(employee.ShiftId!.Value, out Shift? value) ? value : null;
            if (shift == null || !shift.IsActive) continue;

            for (DateTime day = from.Date; day <= through; day = day.AddDays(1))
            {
                if (!shift.AppliesOn(day.DayOfWeek)) continue;
                if (!employee.IsEmployedOn(day)) continue;
                if (tickets.Contains((employee.Id, day))) continue;
                if (punches.Contains((employee.Id, day))) continue;
                // Only approved leave excuses a day; both leave bounds count as on leave.
                if (leaves.Any(l => l.EmployeeId == employee.Id && l.DateFrom.Date <= day && day <= l.DateTo.Date)) continue;

                new Attendance
                {
                    EmployeeId = employee.Id,
                    Date = day,
                    Status = AttendanceStatus.Absent,
                    Hours = 0,
                    Origin = AttendanceOrigin.Computed
                }.CommitChanges();
            }
        }
    }
}
