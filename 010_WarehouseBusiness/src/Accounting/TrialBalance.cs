using System;
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    #region Trial balance

    /// <summary>
    /// The trial balance (<see cref="TrialBalanceRow"/>) report as a domain object:
    /// every account that carries entries over the period, its debit and credit turnovers and
    /// the debit/credit net of the accumulated balance, plus the column totals.
    /// </summary>
    public class TrialBalance
    {
        /// <summary>Every account that carried an entry, with its period turnovers and balance.</summary>
        public List<TrialBalanceRow> Rows { get; } = new List<TrialBalanceRow>();

        /// <summary>The debit turnover of the period over every account.</summary>
        public double TotalPeriodDebit { get; private set; }

        /// <summary>The credit turnover of the period over every account.</summary>
        public double TotalPeriodCredit { get; private set; }

        /// <summary>The debit side of the accumulated balances over every account.</summary>
        public double TotalAccumulatedDebit { get; private set; }

        /// <summary>The credit side of the accumulated balances over every account.</summary>
        public double TotalAccumulatedCredit { get; private set; }

        /// <summary>
        /// Whether the statement is in balance: the period turnovers and the accumulated balances
        /// each cancel out (half a cent of rounding tolerance).
        /// </summary>
        public bool IsBalanced
        {
            get
            {
                // Both checks use the same half-cent tolerance as the rounded totals, so a
                // difference of 0.004 still counts as balanced while 0.005 does not.
                return Math.Abs( TotalPeriodDebit - TotalPeriodCredit ) < 0.005 &&
                       Math.Abs( TotalAccumulatedDebit - TotalAccumulatedCredit ) < 0.005;
            }
        }

        #region Build

        /// <summary>
        /// Assembles the report from the raw rows <see cref="DataProvider.GetTrialBalance"/> returns:
        /// each account's turnovers split into their debit and credit sides. A missing or empty
        /// input yields an empty, in-balance report, so a period with no postings opens cleanly.
        /// </summary>
        public static TrialBalance Build( IEnumerable<ObjectsContainer<long, string, string, double, double>> rows )
        {
            TrialBalance report = new TrialBalance();

            // A null row set is treated as empty, so the report has no rows, all four totals are
            // zero and the statement reads as balanced.
            foreach ( ObjectsContainer<long, string, string, double, double> row in rows ?? Array.Empty<ObjectsContainer<long, string, string, double, double>>() )
            {
                double periodDebit, periodCredit, accumulatedDebit, accumulatedCredit;
                // Value4 holds the period turnover and Value5 the accumulated balance; each signed
                // amount lands on exactly one side, so a row never carries both a debit and a
                // credit of the same pair.
                TrialBalanceRow.Split( row.Value4, out periodDebit, out periodCredit );
                TrialBalanceRow.Split( row.Value5, out accumulatedDebit, out accumulatedCredit );

                report.Rows.Add( new TrialBalanceRow()
                {
                    Code = row.Value2 ?? string.Empty,
                    Name = row.Value3 ?? string.Empty,
                    PeriodDebit = periodDebit,
                    PeriodCredit = periodCredit,
                    AccumulatedDebit = accumulatedDebit,
                    AccumulatedCredit = accumulatedCredit
                } );

                // The totals are summed from the unrounded split amounts, and rounding happens
                // once after the loop, so rounding errors do not pile up per row.
                report.TotalPeriodDebit += periodDebit;
                report.TotalPeriodCredit += periodCredit;
                report.TotalAccumulatedDebit += accumulatedDebit;
                report.TotalAccumulatedCredit += accumulatedCredit;
            }

            // Totals are rounded to cents before IsBalanced compares them, e.g. 100.004 against
            // 100.0 becomes 100.00 against 100.00.
            report.TotalPeriodDebit = Math.Round( report.TotalPeriodDebit, 2 );
            report.TotalPeriodCredit = Math.Round( report.TotalPeriodCredit, 2 );
            report.TotalAccumulatedDebit = Math.Round( report.TotalAccumulatedDebit, 2 );
            report.TotalAccumulatedCredit = Math.Round( report.TotalAccumulatedCredit, 2 );

            return report;
        }

        /// <summary>
        /// The trial balance of one calendar month: its turnovers and the accumulated balance
        /// carried forward from the opening of that year.
        /// </summary>
        public static TrialBalance ForMonth( int year, int month )
        {
            DateTime from = new DateTime( year, month, 1 );
            // The month ends one second before the next one starts, e.g. March 2024 runs from
            // 2024-03-01 00:00:00 to 2024-03-31 23:59:59.
            DateTime to = from.AddMonths( 1 ).AddSeconds( -1 );
            // Accumulated balances run from 1 January of the same year, so they restart every
            // calendar year.
            DateTime balanceFrom = new DateTime( year, 1, 1 );

            return Build( BusinessDomain.DataAccessProvider.GetTrialBalance( from, to, balanceFrom ) );
        }
        #endregion
    }

    #endregion
}
