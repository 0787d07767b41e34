using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    /// <summary>
    /// Build a <see cref="PayrollRun"/>: resolve the calculator, prefetch the run's data in bulk, run
    /// it over every employee, and store the resulting payslips.
    /// </summary>
    public class PayrollService
    {
        public PayrollRunResult Calculate(PayrollRun run)
        {
            // Posted runs are refused before anything is read or deleted, so their payslips stay
            // as they were.
            if (run == null) throw new ArgumentNullException("run");
            if (run.Status == PayrollRunStatus.Posted) throw new InvalidOperationException(Translator.GetString("This payroll run is posted to the general ledger. Reopen it before recalculating."));

            var provider = BusinessDomain.DataAccessProvider;
            var calculator = PayrollCalculators.ResolveCurrent();

            // Bulk-prefetch everything the run needs once, instead of per employee.
            var componentsById = SalaryComponent.GetAll().ToList().GroupBy(component => component.Id).ToDictionary(group => group.Key, group => group.First());
            // Totals are keyed by Value1 as the employee id; if an id appears twice, only its
            // first total is kept.
            var hoursByEmployee = Attendance.GetTotals(run.PeriodFrom, run.PeriodTo).GroupBy(total => total.Value1).ToDictionary(group => group.Key, group => group.First());
            var unpaidTypes = new HashSet<long>(LeaveType.GetAll().Where(type => !type.IsPaid).Select(type => type.Id));
            // Only approved leave of a type marked unpaid reaches the calculator; paid or
            // unapproved leave never reduces pay here.
            var unpaidLeave = Leave.GetOverlapping(run.PeriodFrom, run.PeriodTo).Where(leave => leave.Status == LeaveStatus.Approved && unpaidTypes.Contains(leave.LeaveTypeId)).ToList();

            var result = new PayrollRunResult { RunId = run.Id };

            // One transaction: the old payslips are removed and the new ones written together, so a
            // failed recalculation never leaves the run holding half a set of payslips.
            using (var transaction = new DbTransaction(provider))
            {
                // Deleting first keeps a rerun from adding a second set of payslips; inside the
                // transaction, a failure restores the old ones.
                provider.DeleteHrPayslipsForRun(run.Id);

                foreach (var employee in Employee.GetAll())
                {
                    if (!IsPayableIn(employee, run.PeriodFrom, run.PeriodTo)) continue;

                    // Someone whose employment ended mid-period has no contract on the last day, so
                    // the contract held on the period's first day is used instead.
                    var contract = Contract.GetForDate(employee.Id, run.PeriodTo) ?? Contract.GetForDate(employee.Id, run.PeriodFrom);
                    // An employee with no contract on the period's last or first day gets no payslip
                    // and is only counted, so the run still completes.
                    if (contract == null) { result.EmployeesWithoutContract++; continue; }

                    var context = BuildContext(employee, contract, run, componentsById, hoursByEmployee, unpaidLeave);
                    var calculation = calculator.Calculate(context);

                    var payslip = new Payslip
                    {
                        RunId = run.Id,
                        EmployeeId = employee.Id,
                        ContractId = contract.Id,
                        Gross = calculation.Gross,
                        Deductions = calculation.Deductions,
                        Net = calculation.Net,
                        EmployerCost = calculation.EmployerCost
                    };

                    // The payslip's id exists only after insert, so its lines are written
                    // afterwards and stamped with it.
                    var payslipId = provider.InsertHrPayslip(payslip);
                    foreach (var line in calculation.Lines)
                    {
                        line.PayslipId = payslipId;
                        provider.InsertHrPayslipLine(line);
                    }

                    result.PayslipsCreated++;
                    // These sums add the calculator's unrounded amounts; rounding happens once on
                    // the run totals below, not per payslip.
                    result.TotalGross += calculation.Gross;
                    result.TotalDeductions += calculation.Deductions;
                    result.TotalNet += calculation.Net;
                    result.TotalEmployerCost += calculation.EmployerCost;
                }

                run.TotalGross = Currency.Round(result.TotalGross, PriceType.Sale);
                run.TotalDeductions = Currency.Round(result.TotalDeductions, PriceType.Sale);
                run.TotalNet = Currency.Round(result.TotalNet, PriceType.Sale);
                run.TotalEmployerCost = Currency.Round(result.TotalEmployerCost, PriceType.Sale);
                // Status and totals are committed in the same transaction as the payslips, so a
                // run never shows Calculated without them.
                run.Status = PayrollRunStatus.Calculated;
                run.CommitChanges();

                transaction.Complete();
            }

            // The result reports the rounded, stored totals so that callers see the same figures
            // as the run.
            result.TotalGross = run.TotalGross;
            result.TotalDeductions = run.TotalDeductions;
            result.TotalNet = run.TotalNet;
            result.TotalEmployerCost = run.TotalEmployerCost;
            return result;
        }

        /// <summary>An employee is payable when employed at the start or at the end of the period.</summary>
        public static bool IsPayableIn(Employee employee, DateTime periodFrom, DateTime periodTo)
        {
            if (employee == null) return false;
            // An inactive employee with no end date is never paid, even if IsEmployedOn would say
            // otherwise.
            if (!employee.IsActive && employee.EndDate == null) return false;
            // Employed at the end of the period, or only at its start (someone whose employment ended
            // mid-period) — both should be paid for what they earned.
            return employee.IsEmployedOn(periodTo) || employee.IsEmployedOn(periodFrom);
        }

        private static PayrollContext BuildContext(Employee employee, Contract contract, PayrollRun run, Dictionary<long, SalaryComponent> componentsById, Dictionary<long, ObjectsContainer<long, double, double>> hoursByEmployee, List<Leave> unpaidLeave)
        {
            // An employee with no attendance total still gets a context, with zero worked and
            // overtime hours.
            hoursByEmployee.TryGetValue(employee.Id, out var hours);
            var context = new PayrollContext
            {
                Employee = employee,
                Contract = contract,
                PeriodFrom = run.PeriodFrom,
                PeriodTo = run.PeriodTo,
                PayDate = run.PayDate,
                WorkedHours = hours?.Value2 ?? 0,
                OvertimeHours = hours?.Value3 ?? 0,
                UnpaidLeaveDays = unpaidLeave.Where(leave => leave.EmployeeId == employee.Id).Sum(leave => leave.DaysWithin(run.PeriodFrom, run.PeriodTo))
            };

            // The contract's components are the per-payroll policy; a component without a catalogue
            // entry can't be calculated, so it is skipped rather than failing the run.
            foreach (var contractComponent in contract.GetComponents().Where(c => c.IsActive))
            {
                if (!componentsById.TryGetValue(contractComponent.ComponentId, out var component)) continue;
                // The contract's own amount, when set, overrides the catalogue rate. A zero value
                // falls back to the catalogue rate.
                var effectiveRate = Number.IsZero(contractComponent.Amount) ? component.Rate : contractComponent.Amount;
                // The original catalogue component travels with the chosen rate, so the calculator
                // can use the component's own settings.
                context.Components.Add(new PayrollComponentInput { Component = component, EffectiveRate = effectiveRate });
            }

            return context;
        }

        /// <summary>The outcome of calculating a run.</summary>
        public class PayrollRunResult
        {
            public long RunId { get; set; }
            public int PayslipsCreated { get; set; }
            public int EmployeesWithoutContract { get; set; }
            public double TotalGross { get; set; }
            public double TotalDeductions { get; set; }
            public double TotalNet { get; set; }
            public double TotalEmployerCost { get; set; }
        }
    }
}
