namespace Warehouse.Business.Hr
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Warehouse.Business.Entities;
    using Warehouse.Data;

    /// <summary>
    /// The generic payroll calculator: it computes from the component catalog. A country's
    /// components carry its rates and bases, so the catalog decides what a country pays.
    /// </summary>
    public class ComponentPayrollCalculator : IPayrollCalculator
    {
        /// <summary>
        /// An empty jurisdiction means this calculator claims no country; Register and Resolve
        /// match by jurisdiction, so it is only reached as the fallback.
        /// </summary>
        public string Jurisdiction => string.Empty;

        /// <summary>
        /// Builds a payslip from the base salary, the concrete contract components and the period's
        /// variables (worked/overtime hours, unpaid leave). Each amount is rounded as it is computed,
        /// and the net is the gross minus the employee's deductions.
        /// </summary>
        public PayrollCalculation Calculate(PayrollContext context)
        {
            // Lines are numbered in the order they are added, so line numbers follow the order of
            // the steps below: base, unpaid leave, earnings, then deductions and contributions.
            PayrollCalculation result = new PayrollCalculation();
            int lineNo = 1;

            double baseAmount = Currency.Round(context.Contract.BaseSalary, PriceType.Sale);

            // A zero base salary adds no line, and it also skips the unpaid-leave proration below.
            if (!Number.IsZero(baseAmount))
            {
                result.Lines.Add(new PayslipLine
                {
                    LineNo = lineNo++,
                    Kind = SalaryComponentKind.Earning,
                    Description = Translator.GetString("Base salary"),
                    Amount = baseAmount
                });
            }

            // Unpaid leave reduces the gross, and it also lowers the contributory base.
            double unpaidLeave = 0;

            if (context.UnpaidLeaveDays > 0 && context.PeriodDays > 0 && !Number.IsZero(baseAmount))
            {
                // Prorated by days: a base of 3000 with 3 unpaid days in a 30-day period gives
                // 300, booked as an earning of -300.
                unpaidLeave = Currency.Round(baseAmount * context.UnpaidLeaveDays / context.PeriodDays, PriceType.Sale);

                if (!Number.IsZero(unpaidLeave))
                    result.Lines.Add(new PayslipLine
                    {
                        LineNo = lineNo++,
                        Kind = SalaryComponentKind.Earning,
                        Description = string.Format(Translator.GetString("Unpaid leave ({0} d)"), context.UnpaidLeaveDays),
                        Amount = -unpaidLeave
                    });
            }

            // Components without a catalog entry or with an inactive one are dropped before any
            // amount is computed.
            List<PayrollComponentInput> components = context.Components.Where(input => input.Component != null && input.Component.IsActive).ToList();

            // Contributory base: earnings flagged as base add to it, in order. A negative base component
            // narrows it before contributions are levied.
            double contributoryBase = baseAmount - unpaidLeave;
            List<Tuple<PayrollComponentInput, double>> earnings = new List<Tuple<PayrollComponentInput, double>>();

            foreach (PayrollComponentInput input in components.Where(input => input.Component.Kind == SalaryComponentKind.Earning))
            {
                // Percentage earnings get a placeholder of zero here; their base is not complete
                // until every flat and hourly earning has been added.
                double amount = input.Component.Method == SalaryCalculationMethod.PercentOfBase ? 0 : AmountFor(input, contributoryBase, context);

                earnings.Add(new Tuple<PayrollComponentInput, double>(input, amount));

                // Only non-percentage earnings can widen the base, since percentage ones are still
                // zero at this point; a percentage earning never feeds another.
                if (input.Component.IsBase)
                    contributoryBase += amount;
            }

            // Percentage earnings resolve against the complete contributory base, whatever their column order.
            for (int i = 0; i < earnings.Count; i++)
            {
                PayrollComponentInput input = earnings[i].Item1;

                if (input.Component.Method == SalaryCalculationMethod.PercentOfBase)
                {
                    // Example: with a contributory base of 3200 and a rate of 10, the earning is
                    // 320.
                    double amount = Currency.Round(contributoryBase * input.EffectiveRate / 100.0, PriceType.Sale);

                    earnings[i] = new Tuple<PayrollComponentInput, double>(input, amount);
                }
            }

            foreach (Tuple<PayrollComponentInput, double> earning in earnings)
            {
                // Zero earnings are left off the payslip, but a zero base component has already
                // added nothing to the base.
                if (Number.IsZero(earning.Item2))
                    continue;

                result.Lines.Add(new PayslipLine
                {
                    LineNo = lineNo++,
                    ComponentId = earning.Item1.Component.Id,
                    Kind = SalaryComponentKind.Earning,
                    Description = earning.Item1.Component.Name,
                    Amount = earning.Item2
                });
            }

            // Gross sums every earning line, including the negative unpaid-leave line, so it
            // already has the leave taken out.
            result.Gross = Currency.Round(result.Lines.Where(line => line.Kind == SalaryComponentKind.Earning).Sum(line => line.Amount), PriceType.Sale);

            // Deductions and employer contributions are computed on the same contributory base.
            foreach (PayrollComponentInput input in components.Where(input => input.Component.Kind != SalaryComponentKind.Earning))
            {
                // Non-earnings never change the contributory base, so every deduction and
                // contribution sees the same final base no matter its order.
                double amount = AmountFor(input, contributoryBase, context);

                if (Number.IsZero(amount))
                    continue;

                result.Lines.Add(new PayslipLine
                {
                    LineNo = lineNo++,
                    ComponentId = input.Component.Id,
                    Kind = input.Component.Kind,
                    Description = input.Component.Name,
                    Amount = amount
                });

                // Any kind other than EmployeeDeduction counts as employer cost and does not
                // reduce the net.
                if (input.Component.Kind == SalaryComponentKind.EmployeeDeduction)
                    result.Deductions += amount;
                else
                    result.EmployerCost += amount;
            }

            result.Deductions = Currency.Round(result.Deductions, PriceType.Sale);
            result.EmployerCost = Currency.Round(result.EmployerCost, PriceType.Sale);
            // Only employee deductions come off the net; employer cost sits on top of the gross.
            // Example: gross 3520 with deductions 220 gives a net of 3300.
            result.Net = Currency.Round(result.Gross - result.Deductions, PriceType.Sale);

            return result;
        }

        /// <summary>
        /// The amount a component yields. Percentages are relative to the contributory base;
        /// per-hour components to the worked or overtime hours; anything else is a fixed amount.
        /// </summary>
        private static double AmountFor(PayrollComponentInput input, double contributoryBase, PayrollContext context)
        {
            switch (input.Component.Method)
            {
                case SalaryCalculationMethod.PercentOfBase:
                    return Currency.Round(contributoryBase * input.EffectiveRate / 100.0, PriceType.Sale);

                case SalaryCalculationMethod.PerWorkedHour:
                    return Currency.Round(input.EffectiveRate * context.WorkedHours, PriceType.Sale);

                case SalaryCalculationMethod.PerOvertimeHour:
                    return Currency.Round(input.EffectiveRate * context.OvertimeHours, PriceType.Sale);

                default:
                    // Fixed amounts and any method not listed above yield the rate itself,
                    // rounded.
                    return Currency.Round(input.EffectiveRate, PriceType.Sale);
            }
        }
    }
}
