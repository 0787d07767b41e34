namespace Warehouse.Business.Hr
{
    using Warehouse.Data;

    /// <summary>
    /// One line of a payslip. The <see cref="Description"/> is the component's name at the time of
    /// the run — kept, not looked up — so a payslip stays intelligible even after its component is
    /// renamed or deleted.
    /// </summary>
    public class PayslipLine
    {
        private long id = -1;

        [DbColumn(DataField.PayslipLine1ID)]
        public long Id
        {
            get => this.id;
            set => this.id = value;
        }

        [DbColumn(DataField.PayslipLine2PayslipID)]
        public long PayslipId { get; set; }

        /// <summary>
        /// Sets the order in which lines show on the payslip, starting at 1.
        /// </summary>
        [DbColumn(DataField.PayslipLine3LineNo)]
        public int LineNo { get; set; }

        /// <summary>The component it was computed from; null for the base-salary and unpaid-leave lines.</summary>
        [DbColumn(DataField.PayslipLine4ComponentID)]
        public long? ComponentId { get; set; }

        [DbColumn(DataField.PayslipLine5Kind)]
        public SalaryComponentKind Kind { get; set; }

        [DbColumn(DataField.PayslipLine6Description, 255)]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Negative for the unpaid-leave line, positive otherwise as the calculator builds it.
        /// </summary>
        [DbColumn(DataField.PayslipLine7Amount)]
        public double Amount { get; set; }
    }
}
