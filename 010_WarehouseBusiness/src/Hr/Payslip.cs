namespace Warehouse.Business.Hr
{
    using Warehouse.Data;
    using Warehouse.Data.Model;

    /// <summary>
    /// One employee's settlement inside a payroll run: the base salary and every component line that
    /// applied to them, with the gross, the deductions, the net and the employer's cost on top.
    /// </summary>
    public class Payslip
    {
        /// <summary>
        /// -1 marks a payslip that has not been saved yet.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.Payslip1ID)]
        public long Id
        {
            get => this.id;
            set => this.id = value;
        }

        [DbColumn(DataField.Payslip2RunID)]
        public long RunId { get; set; }

        [DbColumn(DataField.Payslip3EmployeeID)]
        public long EmployeeId { get; set; }

        [DbColumn(DataField.Payslip4ContractID)]
        public long ContractId { get; set; }

        /// <summary>
        /// Gross already has unpaid leave taken out; Net is Gross minus Deductions, and
        /// EmployerCost is not part of either.
        /// </summary>
        [DbColumn(DataField.Payslip5Gross)]
        public double Gross { get; set; }

        [DbColumn(DataField.Payslip6Deductions)]
        public double Deductions { get; set; }

        [DbColumn(DataField.Payslip7Net)]
        public double Net { get; set; }

        [DbColumn(DataField.Payslip8EmployerCost)]
        public double EmployerCost { get; set; }

        public LazyListModel<PayslipLine> GetLines()
        {
            return BusinessDomain.DataAccessProvider.GetHrPayslipLines<PayslipLine>(this.Id);
        }
    }
}
