using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Hr;

/// <summary>
/// The vacation ledger, one payroll run at a time: the days the period earned and the days its
/// approved vacation leave consumed. A run already in the ledger is left alone, and an employee
/// without any entry is first opened at the balance computed up to the day before the period.
/// </summary>
public class VacationLedgerService
{
	/// <summary>
	/// The movement of one run: the days the period earns at the given rate over the whole months
	/// it spans, and the days its leave consumes.
	/// </summary>
	public static (double Earned, double Taken) Movement(DateTime from, DateTime to, double daysPerMonth, double takenDays)
	{
		// Earned comes from whole months only. Example: 2.5 days over a 31-day period is one
		// month, so 2.5 days.
		return (Math.Round(MonthsWithin(from, to) * daysPerMonth, 2), Math.Round(takenDays, 2));
	}

	/// <summary>
	/// The months an inclusive period spans, counted in thirty-day months rounded half away from
	/// zero; never less than one, and zero for a period that ends before it starts.
	/// </summary>
	public static int MonthsWithin(DateTime from, DateTime to)
	{
		if (to.Date < from.Date)
		{
			return 0;
		}
		// Inclusive of both ends: the same from and to date is one day.
		int days = (int) (to.Date - from.Date).TotalDays + 1;
		// Example: 45 days is 1.5 and rounds to 2; 44 days rounds to 1; a 10-day period still
		// counts 1.
		return Math.Max(1, (int) Math.Round(days / 30d, MidpointRounding.AwayFromZero));
	}

	/// <summary>The value of a number of days at a monthly base salary of thirty days.</summary>
	public static double AmountFor(double baseSalary, double days)
	{
		// Example: a base of 3000 for 2.5 days is 100 a day, so 250.
		return Math.Round(baseSalary / 30 * days, 2);
	}

	/// <summary>
	/// Records the vacation movement of one run, once per run and employee, and opens the ledger of
	/// anyone it meets for the first time. Returns how many entries it wrote.
	/// </summary>
	public int WriteForRun(PayrollRun run, long userId)
	{
		if (run is null)
		{
			return 0;
		}

		double rate = VacationBalance.ConfiguredRate();
		// Only approved leave of a type that counts as vacation consumes the balance.
		List<LeaveType> vacationTypes = LeaveType.GetAll().Where(type => type.CountsAsVacation).ToList();
		// Leave that overlaps the period is fetched once for the whole run; DaysWithin later takes
		// only the days inside it.
		List<Leave> overlapping = Leave.GetOverlapping(run.PeriodFrom, run.PeriodTo).Where(leave => leave.Status == LeaveStatus.Approved && vacationTypes.Any(type => type.Id == leave.LeaveTypeId)).ToList();

		List<Payslip> slips = run.GetPayslips().ToList();

		int written = 0;
		foreach (Payslip slip in slips)
		{
			// Once a run is in an employee's ledger, running it again writes nothing for them.
			if (VacationLedgerEntry.ExistsForRun(slip.EmployeeId, run.Id))
			{
				continue;
			}
			Employee? employee = Employee.GetById(slip.EmployeeId);
			if (employee is null)
			{
				continue;
			}

			VacationLedgerEntry? previous = VacationLedgerEntry.Last(slip.EmployeeId);
			if (previous is null)
			{
				// The opening line carries the balance before the period; the run's entry then
				// builds on it.
				previous = WriteOpening(employee, run.PeriodFrom, rate, userId);
				written++;
			}

			double taken = overlapping.Where(leave => leave.EmployeeId == slip.EmployeeId).Sum(leave => leave.DaysWithin(run.PeriodFrom, run.PeriodTo));
			(double earned, double spent) = Movement(run.PeriodFrom, run.PeriodTo, rate, taken);
			// Valued at the contract in force at the end of the period, or for someone whose
			// employment ended mid-period, at the one held on its first day.
			Contract? contract = Contract.GetForDate(slip.EmployeeId, run.PeriodTo) ?? Contract.GetForDate(slip.EmployeeId, run.PeriodFrom);
			// With no contract in force the amounts are zero, but the days are still recorded.
			double monthlyBase = contract?.BaseSalary ?? 0;
			double earnedAmount = AmountFor(monthlyBase, earned);
			double takenAmount = AmountFor(monthlyBase, spent);
			// Days and amounts are net of the period: earned less taken.
			double days = Math.Round(earned - spent, 2);
			double amount = Math.Round(earnedAmount - takenAmount, 2);

			new VacationLedgerEntry
			{
				EmployeeId = slip.EmployeeId,
				Date = run.PeriodTo.Date,
				Kind = spent > 0 ? VacationLedgerKind.Taken : VacationLedgerKind.Accrual,
				// The run's own id, not its label: a re-opened period mints the same Code.
				RunId = run.Id,
				Reference = run.Code ?? string.Empty,
				Days = days,
				Amount = amount,

				BalanceDays = Math.Round((previous?.BalanceDays ?? 0) + days, 2),
				BalanceAmount = Math.Round((previous?.BalanceAmount ?? 0) + amount, 2),
				UserId = userId,
			}.Insert();
			written++;
		}
		return written;
	}

	/// <summary>
	/// The first entry of an employee's ledger: the balance earned and not yet taken before the
	/// period, carried in one line dated the day before it.
	/// </summary>
	private VacationLedgerEntry WriteOpening(Employee employee, DateTime periodFrom, double rate, long userId)
	{
		DateTime asOf = periodFrom.Date.AddDays(-1);
		// Leave is filtered by its start date only; the days of such leave falling on or after the
		// period are taken back out, since the runs that cover them record them.
		List<Leave> startedBefore = Leave.GetAll().Where(leave => leave.DateFrom.Date <= asOf).ToList();
		List<LeaveType> types = LeaveType.GetAll().ToList();
		double used = VacationBalance.UsedDays(employee.Id, startedBefore, types);
		used -= startedBefore.Where(leave => leave.EmployeeId == employee.Id && leave.Status == LeaveStatus.Approved && types.Any(type => type.CountsAsVacation && type.Id == leave.LeaveTypeId)).Sum(leave => leave.DaysWithin(periodFrom.Date, DateTime.MaxValue.Date));
		(_, _, double days) = VacationBalance.Compute(VacationBalance.MonthsOfService(employee.HireDate ?? asOf, employee.EndDate, asOf), rate, used);
		Contract? contract = Contract.GetForDate(employee.Id, asOf);

		VacationLedgerEntry opening = new VacationLedgerEntry
		{
			EmployeeId = employee.Id,
			Date = asOf,
			Kind = VacationLedgerKind.Opening,
			Reference = string.Empty,
			Days = days,
			Amount = AmountFor(contract?.BaseSalary ?? 0, days),
			Note = Translator.GetString("Balance carried when the ledger was opened"),
		};
		// The first entry's running balance equals its own movement.
		opening.BalanceDays = opening.Days;
		opening.BalanceAmount = opening.Amount;
		opening.UserId = userId;
		opening.Insert();
		return opening;
	}

	/// <summary>
	/// Removes the entries a re-opened or abandoned run left behind, so opening the period again does
	/// not stack a second accrual on top of the first.
	/// </summary>
	public void RemoveForRun(long runId)
	{
		// This must run before a run is written again, since WriteForRun skips any run already in
		// the ledger.
		VacationLedgerEntry.DeleteForRun(runId);
	}
}
