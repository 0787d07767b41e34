/*
 * Maps one payroll run to its table through DbColumn attributes, and passes saves, lookups and
 * deletes to BusinessDomain.DataAccessProvider. The run carries its period, pay date, status and
 * four stored totals. It also holds payment details such as card payment, a cheque instrument, and
 * a return number and date. Payslips and payslip lines are not kept on the object; GetPayslips and
 * GetPayslipLines query them by the run's current Id each time they are called.
 */
namespace Warehouse.Business.Hr
{
    using System;
    using Warehouse.Data;
    using Warehouse.Data.Model;

    /// <summary>
    /// One calculated payroll: the employees paid on one date, for one period, with the run's totals.
    /// </summary>
    public class PayrollRun
    {
        /// <summary>
        /// Starts at -1 on a new run; the payslip queries below use this value as it stands.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.PayrollRun1ID)]
        public long Id
        {
            get => this.id;
            set => this.id = value;
        }

        [DbColumn(DataField.PayrollRun2Code, 50)]
        public string Code { get; set; } = string.Empty;

        [DbColumn(DataField.PayrollRun3PeriodFrom)]
        public DateTime PeriodFrom { get; set; }

        [DbColumn(DataField.PayrollRun4PeriodTo)]
        public DateTime PeriodTo { get; set; }

        [DbColumn(DataField.PayrollRun5PayDate)]
        public DateTime PayDate { get; set; }

        [DbColumn(DataField.PayrollRun6Status)]
        public PayrollRunStatus Status { get; set; }

        /// <summary>
        /// The four totals are plain stored values; nothing here sums them from the payslips, so
        /// they match the Payslip rows only when they are set to match.
        /// </summary>
        [DbColumn(DataField.PayrollRun7TotalGross)]
        public double TotalGross { get; set; }

        [DbColumn(DataField.PayrollRun8TotalDeductions)]
        public double TotalDeductions { get; set; }

        [DbColumn(DataField.PayrollRun9TotalNet)]
        public double TotalNet { get; set; }

        [DbColumn(DataField.PayrollRun10TotalEmployerCost)]
        public double TotalEmployerCost { get; set; }

        /// <summary>
        /// Nullable; null means no journal entry Id is recorded for the run.
        /// </summary>
        [DbColumn(DataField.PayrollRun11JournalEntryID)]
        public long? JournalEntryId { get; set; }

        /// <summary>
        /// Defaults to the local time at which the object was constructed, not the time it is
        /// saved.
        /// </summary>
        [DbColumn(DataField.PayrollRun12CreatedAt)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.PayrollRun13CreatedBy)]
        public long CreatedBy { get; set; }

        /// <summary>A free note on the run, if any.</summary>
        [DbColumn(DataField.PayrollRun14Note, 1000)]
        public string? Note { get; set; }

        [DbColumn(DataField.PayrollRun15PayrollType)]
        public PayrollType PayrollType { get; set; } = PayrollType.Salaries;

        [DbColumn(DataField.PayrollRun16PaidByCard)]
        public bool PaidByCard { get; set; }

        [DbColumn(DataField.PayrollRun17ChequeInstrumentID)]
        public long? ChequeInstrumentId { get; set; }

        [DbColumn(DataField.PayrollRun18ReturnNumber, 50)]
        public string? ReturnNumber { get; set; }

        [DbColumn(DataField.PayrollRun19ReturnDate)]
        public DateTime? ReturnDate { get; set; }

        public PayrollRun CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateHrPayrollRun(this);
            return this;
        }

        public static LazyListModel<PayrollRun> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllHrPayrollRuns<PayrollRun>();
        }

        public static PayrollRun? GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetHrPayrollRunById<PayrollRun>(id);
        }

        public static void Delete(long id)
        {
            // Only this provider call is made here; VacationLedgerEntry.DeleteForRun is a separate
            // call that removes ledger rows booked under a run.
            BusinessDomain.DataAccessProvider.DeleteHrPayrollRun(id);
        }

        /// <summary>The calculated payslips of this run — one per employee paid.</summary>
        public LazyListModel<Payslip> GetPayslips()
        {
            return BusinessDomain.DataAccessProvider.GetHrPayslips<Payslip>(this.Id);
        }

        /// <summary>Every line of this run, across all its payslips.</summary>
        public LazyListModel<PayslipLine> GetPayslipLines()
        {
            return BusinessDomain.DataAccessProvider.GetHrPayslipLinesForRun<PayslipLine>(this.Id);
        }
    }
}
