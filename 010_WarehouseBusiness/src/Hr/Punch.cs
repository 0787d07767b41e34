using System;
using System.Collections.Generic;
using System.Linq;

using Warehouse.Data;

namespace Warehouse.Business.Hr;

/// <summary>
/// One time-clock punch — an entry or an exit of an employee at a punch point — and the
/// attendance day derived from it. Overtime is only proposed here; it becomes hours to pay
/// only when it is approved.
/// </summary>
public class Punch
{
	/// <summary>
	/// The longest a shift may stay open before an exit no longer closes it — an operational
	/// threshold, not a statutory figure.
	/// </summary>
	public const int OpenShiftWindowHours = 16;

	/// <summary>
	/// Minus one until the punch is stored; a non-negative id is read as one already assigned.
	/// </summary>
	private long id = -1;

	[DbColumn(DataField.HrPunchId)]
	public long Id
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	[DbColumn(DataField.HrPunchEmployeeId)]
	public long EmployeeId { get; set; }

	[DbColumn(DataField.HrPunchPointId)]
	public long PointId { get; set; }

	[DbColumn(DataField.HrPunchDirection)]
	public PunchDirection Direction { get; set; } = PunchDirection.In;

	[DbColumn(DataField.HrPunchMoment)]
	public DateTime Moment { get; set; }

	/// <summary>The origin address of the request.</summary>
	[DbColumn(DataField.HrPunchIp, 45)]
	public string Ip { get; set; }

	[DbColumn(DataField.HrPunchUserAgent, 255)]
	public string UserAgent { get; set; }

	/// <summary>Browser geolocation, when it was captured.</summary>
	[DbColumn(DataField.HrPunchLatitude)]
	public double? Latitude { get; set; }

	[DbColumn(DataField.HrPunchLongitude)]
	public double? Longitude { get; set; }

	/// <summary>
	/// Records one punch and recomputes the day it falls in and the day before, whose shift it may close.
	/// </summary>
	public static Punch Record(long employeeId, long pointId, PunchDirection direction, string ip, string userAgent, double? latitude = null, double? longitude = null, DateTime? moment = null)
	{
		Punch punch = new Punch
		{
			EmployeeId = employeeId,
			PointId = pointId,
			Direction = direction,
			Moment = moment ?? BusinessDomain.Now,
		};
		// Cut to the column widths declared on the properties, 45 and 255 characters; null and
		// empty pass through unchanged.
		punch.Ip = Truncate(ip, 45);
		punch.UserAgent = Truncate(userAgent, 255);
		punch.Latitude = latitude;
		punch.Longitude = longitude;

		BusinessDomain.DataAccessProvider.AddHrPunch(punch);

		// The day before is recomputed too: a first exit after midnight may close the shift that
		// day opened.
		RecomputeDay(employeeId, punch.Moment.Date);
		RecomputeDay(employeeId, punch.Moment.Date.AddDays(-1));
		return punch;
	}

	/// <summary>Every punch in the inclusive range, across all employees.</summary>
	public static List<Punch> Get(DateTime momentFrom, DateTime momentTo)
	{
		return BusinessDomain.DataAccessProvider.GetHrPunches<Punch>(momentFrom, momentTo).ToList();
	}

	/// <summary>One employee's punches in the inclusive range.</summary>
	public static List<Punch> GetForEmployee(long employeeId, DateTime momentFrom, DateTime momentTo)
	{
		return BusinessDomain.DataAccessProvider.GetHrPunchesForEmployee<Punch>(employeeId, momentFrom, momentTo).ToList();
	}

	/// <summary>
	/// An employee's most recent punch inside the open-shift window. Null when there is none.
	/// </summary>
	public static Punch GetLastRecent(long employeeId)
	{
		DateTime now = BusinessDomain.Now;
		// Only punches in the last sixteen hours count, so a shift left open longer than the
		// window yields null rather than a stale entry.
		return GetForEmployee(employeeId, now.AddHours(-OpenShiftWindowHours), now).LastOrDefault();
	}

	/// <summary>
	/// Rebuilds the attendance day for one employee and one calendar date: its punches plus the
	/// overnight exit that may close the shift the day opened (<see cref="PairDay"/>), its late
	/// minutes, and the overtime it proposes. A registered day is never overwritten.
	/// </summary>
	public static void RecomputeDay(long employeeId, DateTime date)
	{
		Attendance current = Attendance.GetForDay(employeeId, date);
		// A registered day is kept exactly as entered; punches never overwrite it.
		if (current != null && current.Origin == AttendanceOrigin.Manual)
		{
			return;
		}

		// The previous day through the next day: the first punch after midnight may be the exit
		// that closes an overnight shift.
		List<Punch> around = GetForEmployee(employeeId, date.Date.AddDays(-1), date.Date.AddDays(2).AddSeconds(-1));
		List<Punch> previous = around.Where(punch => punch.Moment.Date == date.Date.AddDays(-1)).ToList();
		List<Punch> punches = around.Where(punch => punch.Moment.Date == date.Date).ToList();

		Punch nextDayFirst = around.FirstOrDefault(punch => punch.Moment.Date == date.Date.AddDays(1));

		// A punch at an entry-only point never closes a shift, so it cannot be the overnight exit.
		HashSet<long> entryOnlyPointIds = around.Count > 0
			? PunchPoint.GetAll().Where(point => point.EntryOnly).Select(point => point.Id).ToHashSet()
			: new HashSet<long>();
		// An entry-only punch after midnight is dropped here so that PairDay never treats it as
		// the overnight exit.
		if (nextDayFirst != null && entryOnlyPointIds.Contains(nextDayFirst.PointId))
		{
			nextDayFirst = null;
		}

		Employee employee = Employee.GetById(employeeId);
		Shift shift = employee != null && employee.ShiftId.HasValue ? Shift.GetById(employee.ShiftId.Value) : null;
		bool scheduledDay = shift != null && shift.IsActive && shift.AppliesOn(date.DayOfWeek);
		bool entryOnlyDay = IsEntryOnlyDay(punches, entryOnlyPointIds);

		// A day of only entry-only punches has no exits to pair, so it is credited with the
		// shift's expected hours when scheduled and zero otherwise. The previous day's open moment
		// is passed only when that day was paired normally.
		PairResult pairing = entryOnlyDay
			? new PairResult(scheduledDay ? shift.ExpectedHours : 0, null)
			: PairDay(punches, !IsEntryOnlyDay(previous, entryOnlyPointIds) ? PairDay(previous, null, null).OpenFrom : null, nextDayFirst);

		// A day with no paired hours and no open shift keeps no attendance row.
		if (!entryOnlyDay && pairing.Hours <= 0 && !pairing.EndsOpen)
		{
			// Only a computed day is removed; any other day on file stays.
			if (current != null && current.Origin == AttendanceOrigin.Computed)
			{
				Attendance.Delete(current.Id);
			}
			return;
		}

		Attendance attendance = current ?? new Attendance { EmployeeId = employeeId, Date = date.Date };
		attendance.Status = AttendanceStatus.Present;
		attendance.Hours = Math.Round(pairing.Hours, 2);
		attendance.Origin = AttendanceOrigin.Computed;
		// An open day stays present with the hours closed so far; reaching the next day's exit
		// recomputes it.
		attendance.OpenDay = pairing.EndsOpen;
		if (scheduledDay)
		{
			// On an entry-only day every punch is an entry, so the first punch of any direction is
			// taken.
			Punch firstEntry = entryOnlyDay ? punches.FirstOrDefault() : punches.FirstOrDefault(punch => punch.Direction == PunchDirection.In);
			attendance.MinutesLate = firstEntry != null ? Shift.LateBy(firstEntry.Moment, shift.StartMinutes, shift.ToleranceMinutes) : 0;

			// Worked time past the expected hours, proposed only. An open shift never proposes
			// overtime — there is no exit to measure it.
			attendance.ProposedOvertimeHours = !entryOnlyDay && !pairing.EndsOpen && pairing.Hours > shift.ExpectedHours
				? Math.Round(pairing.Hours - shift.ExpectedHours, 2)
				: 0;
		}
		else
		{
			attendance.MinutesLate = 0;
			attendance.ProposedOvertimeHours = 0;
		}

		attendance.CommitChanges();
	}

	/// <summary>True when every punch of the day came from an entry-only point.</summary>
	public static bool IsEntryOnlyDay(IReadOnlyList<Punch> punches, ISet<long> entryOnlyPointIds)
	{
		// False for an empty day or when no entry-only points exist, so such days are paired
		// normally.
		return punches.Count > 0 && entryOnlyPointIds.Count > 0 && punches.All(punch => entryOnlyPointIds.Contains(punch.PointId));
	}

	/// <summary>
	/// Pairs one day's punches into worked hours. <paramref name="previousOpenFrom"/> is the moment
	/// the previous day's shift stayed open (null when closed); <paramref name="nextDayFirst"/> is
	/// the first punch of the following calendar day. An overnight shift belongs to the day it
	/// starts: the day's first exit, when it closes the previous day's open shift within the
	/// window, is skipped here, and the next day's first exit closes this day's open shift.
	/// </summary>
	public static PairResult PairDay(IReadOnlyList<Punch> punches, DateTime? previousOpenFrom, Punch nextDayFirst)
	{
		double hours = 0;
		DateTime? open = null;
		bool first = true;
		foreach (Punch punch in punches)
		{
			// Only the day's first punch can close the previous day's shift, and only as an exit
			// within sixteen hours of that shift's entry. Example: in at 22:00, out at 06:00 is
			// eight hours and is skipped here.
			bool closeOvernight = first && punch.Direction == PunchDirection.Out && previousOpenFrom.HasValue && (punch.Moment - previousOpenFrom.Value).TotalHours <= OpenShiftWindowHours;
			first = false;

			if (closeOvernight)
			{
				continue;
			}

			if (punch.Direction == PunchDirection.In)
			{
				// A second entry with no exit in between replaces the first, and the unmatched
				// span is not counted.
				open = punch.Moment;
			}
			else if (open.HasValue)
			{
				// An exit with no open entry adds nothing.
				hours += (punch.Moment - open.Value).TotalHours;
				open = null;
			}
		}

		// An entry still open at day end is closed by the next day's first punch when that punch
		// is an exit within the window; the hours count for this day.
		if (open.HasValue && nextDayFirst != null && nextDayFirst.Direction == PunchDirection.Out && (nextDayFirst.Moment - open.Value).TotalHours <= OpenShiftWindowHours)
		{
			hours += (nextDayFirst.Moment - open.Value).TotalHours;
			open = null;
		}

		return new PairResult(hours, open);
	}

	/// <summary>
	/// The hours paired from one day's punches and the moment its shift stayed open, if any.
	/// </summary>
	public readonly struct PairResult(double hours, DateTime? openFrom)
	{
		public double Hours { get; } = hours;

		/// <summary>Null for a closed day: every entry met its exit.</summary>
		public DateTime? OpenFrom { get; } = openFrom;

		public bool EndsOpen => this.OpenFrom.HasValue;
	}

	private static string Truncate(string? value, int max)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		return value.Length > max ? value.Substring(0, max) : value;
	}
}
