namespace Warehouse.Business.Hr;

using System;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

/// <summary>
/// One named shift an employee can be assigned. A shift is a weekly schedule (which days it
/// applies on, the clock-in/clock-out window, and a late-arrival tolerance), not a single dated
/// clock segment.
/// </summary>
public class Shift
{
    /// <summary>
    /// An Id of -1 marks a shift not yet saved.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.ShiftId)]
    public long Id { get => id; set => id = value; }

    [DbColumn(DataField.ShiftName, 255)]
    public string Name { get; set; } = string.Empty;

    /// <summary>Clock-in, as minutes since midnight — e.g. 480 is 08:00.</summary>
    [DbColumn(DataField.ShiftStartMinutes)]
    public int StartMinutes { get; set; } = 8 * 60;

    /// <summary>Clock-out, as minutes since midnight. May be smaller than <see cref="StartMinutes"/> — the shift crosses midnight then.</summary>
    [DbColumn(DataField.ShiftEndMinutes)]
    public int EndMinutes { get; set; } = 17 * 60;

    /// <summary>
    /// Which days of the week the shift applies on, as a bitmask — bit 0 is Monday through bit 6
    /// for Sunday, see <see cref="AppliesOn(DayOfWeek)"/>. Defaults to Monday through Friday.
    /// </summary>
    [DbColumn(DataField.ShiftDaysOfWeek)]
    public int DaysOfWeek { get; set; } = 31;

    /// <summary>Late-arrival tolerance, in minutes. See <see cref="LateBy(DateTime, int, int)"/>.</summary>
    [DbColumn(DataField.ShiftToleranceMinutes)]
    public int ToleranceMinutes { get; set; } = 10;

    [DbColumn(DataField.ShiftIsActive)]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Expected hours on a shift day — <c>(<see cref="EndMinutes"/> - <see cref="StartMinutes"/>) /
    /// 60</c>, wrapping once at midnight exactly like the clock (a 22:00–06:00 shift is 8 hours).
    /// </summary>
    public double ExpectedHours => (EndMinutes - StartMinutes + 1440) % 1440 / 60.0;

    /// <summary>Whether the shift applies on <paramref name="day"/>. See <see cref="DaysOfWeek"/> for the bit layout.</summary>
    public bool AppliesOn(DayOfWeek day)
    {
        // DayOfWeek numbers Sunday as 0, so Sunday is moved to bit 6 and the other days shift down
        // one bit.
        int bit = day == DayOfWeek.Sunday ? 1 << 6 : 1 << ((int)day - 1);
        return (DaysOfWeek & bit) != 0;
    }

    /// <summary>
    /// Lateness in minutes past <paramref name="startMinutes"/> for a clock-in at
    /// <paramref name="firstIn"/> (its Hour and Minute) — 0 when the arrival is within
    /// <paramref name="toleranceMinutes"/> (an arrival exactly at the tolerance boundary does not
    /// count as late), otherwise the full number of minutes past <paramref name="startMinutes"/>.
    /// </summary>
    public static int LateBy(DateTime firstIn, int startMinutes, int toleranceMinutes)
    {
        // Only the hour and minute are read, so the date part of the clock-in plays no role, and
        // an early arrival gives a negative value that counts as on time.
        int minutesLate = firstIn.Hour * 60 + firstIn.Minute - startMinutes;
        // Past the tolerance the whole lateness is returned, e.g. start 480, tolerance 10 and
        // arrival 08:15 give 15.
        return minutesLate <= toleranceMinutes ? 0 : minutesLate;
    }

    public Shift CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateHrShift(this);
        return this;
    }

    public static LazyListModel<Shift> GetAll()
        => BusinessDomain.DataAccessProvider.GetAllHrShifts<Shift>();

    /// <summary>The shift with <paramref name="shiftId"/>, or null when no such shift exists.</summary>
    public static Shift? GetById(long shiftId)
        => GetAll().FirstOrDefault(shift => shift.Id == shiftId);

    /// <summary>May this shift be deleted?</summary>
    public static DeletePermission RequestDelete(long id)
        => BusinessDomain.DataAccessProvider.CanDeleteHrShift(id);

    /// <summary>
    /// Deletes a shift — check <see cref="RequestDelete(long)"/> first.
    /// </summary>
    public static void Delete(long id)
        => BusinessDomain.DataAccessProvider.DeleteHrShift(id);
}
