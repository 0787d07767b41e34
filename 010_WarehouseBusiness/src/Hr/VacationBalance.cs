using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Warehouse.Data;

namespace Warehouse.Business.Hr;

/// <summary>
/// Vacation earned and used — the balance behind the Vacations tab. Days are earned per month
/// of service at a configurable rate, two and a half days per month by default, which yields
/// fifteen days a year.
/// </summary>
public static class VacationBalance
{
	/// <summary>Two and a half days a month is fifteen a year.</summary>
	public const double DefaultDaysPerMonth = 2.5;

	/// <summary>The configuration key that overrides the rate, in days earned per month of service.</summary>
	public const string RateConfigKey = "HrVacationDaysPerMonth";

	/// <summary>Whole months of service from hiring to the given date, capped at the employee's leaving date.</summary>
	public static int MonthsOfService(DateTime hireDate, DateTime? endDate, DateTime asOf)
	{
		// A leaving date before asOf ends the count there.
		DateTime endpoint = endDate.HasValue && endDate.Value < asOf ? endDate.Value : asOf;
		if (endpoint <= hireDate)
		{
			return 0;
		}
		// Example: hired 15 March, asOf 10 June gives three calendar months, less one because the
		// 15th has not come, so two.
		int months = (endpoint.Year - hireDate.Year) * 12 + (endpoint.Month - hireDate.Month);
		if (endpoint.Day < hireDate.Day)
		{
			months -= 1; // the month is not complete yet
		}
		return Math.Max(0, months);
	}

	/// <summary>Days earned by service, the days used, and what remains.</summary>
	public static (double Earned, double Used, double Balance) Compute(int monthsOfService, double daysPerMonth, double usedDays)
	{
		// Each figure is rounded to two decimals, and the balance is the difference of the rounded
		// values; it goes negative when more is used than earned.
		double earned = Math.Round(monthsOfService * daysPerMonth, 2);
		double used = Math.Round(usedDays, 2);
		return (earned, used, Math.Round(earned - used, 2));
	}

	/// <summary>The configured rate; the 2.5 default when the key is absent, unreadable or not positive.</summary>
	public static double ConfiguredRate()
	{
		string raw = BusinessDomain.DataAccessProvider.GetConfigurationByKey(RateConfigKey, 1);
		// The invariant culture reads the value with a point for decimals; zero or negative falls
		// back to the default.
		return double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out double rate) && rate > 0 ? rate : DefaultDaysPerMonth;
	}

	/// <summary>
	/// Days the employee has spent on vacation — approved leave only, and only among the types that
	/// count as vacation.
	/// </summary>
	public static double UsedDays(long employeeId, IEnumerable<Leave> leave, IEnumerable<LeaveType> types)
	{
		HashSet<long> vacationTypes = types.Where(type => type.CountsAsVacation).Select(type => type.Id).ToHashSet();
		return leave.Where(entry => entry.EmployeeId == employeeId && entry.Status == LeaveStatus.Approved && vacationTypes.Contains(entry.LeaveTypeId)).Sum(entry => entry.Days);
	}
}
