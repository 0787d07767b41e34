/*
 * Maps one catalog salary component to its table through DbColumn attributes. Static methods list,
 * check and delete components, and CommitChanges saves one, all through
 * BusinessDomain.DataAccessProvider. ComponentPayrollCalculator reads its Kind, Method, IsBase and
 * IsActive when it builds a payslip.
 */
namespace Warehouse.Business.Hr
{
    using Warehouse.Data;
    using Warehouse.Data.Model;

    public class SalaryComponent
    {
        private long id = -1;

        [DbColumn(DataField.SalaryComponent1ID)]
        public long Id
        {
            get => this.id;
            set => this.id = value;
        }

        [DbColumn(DataField.SalaryComponent2Code, 50)]
        public string Code { get; set; } = string.Empty;

        [DbColumn(DataField.SalaryComponent3Name, 255)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Only Earning components with IsBase set widen the contributory base. A PercentOfBase
        /// earning adds nothing to it even with IsBase set, because its amount is still 0 when the
        /// base is summed.
        /// </summary>
        [DbColumn(DataField.SalaryComponent4Kind)]
        public SalaryComponentKind Kind { get; set; } = SalaryComponentKind.Earning;

        /// <summary>
        /// Decides how the calculator reads the rate: PercentOfBase at 12.5 on a base of 2000 gives
        /// 250, PerWorkedHour at 10 over 160 worked hours gives 1600, and FixedAmount returns the
        /// rate itself.
        /// </summary>
        [DbColumn(DataField.SalaryComponent5Method)]
        public SalaryCalculationMethod Method { get; set; } = SalaryCalculationMethod.FixedAmount;

        /// <summary>The standard rate, amount or factor; a contract may restate it.</summary>
        [DbColumn(DataField.SalaryComponent6Rate)]
        public double Rate { get; set; }

        /// <summary>Whether it enters the contributory base for the rest of the payroll.</summary>
        [DbColumn(DataField.SalaryComponent7IsBase)]
        public bool IsBase { get; set; }

        /// <summary>
        /// The calculator drops inactive components before any amount is computed.
        /// </summary>
        [DbColumn(DataField.SalaryComponent8IsActive)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// The role the component plays in a country's calculation, such as a social contribution.
        /// </summary>
        [DbColumn(DataField.SalaryComponent9Role)]
        public SalaryComponentRole Role { get; set; }

        public SalaryComponent CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateHrSalaryComponent(this);
            return this;
        }

        public static LazyListModel<SalaryComponent> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllHrSalaryComponents<SalaryComponent>();
        }

        public static DeletePermission RequestDelete(long id)
        {
            return BusinessDomain.DataAccessProvider.CanDeleteHrSalaryComponent(id);
        }

        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteHrSalaryComponent(id);
        }
    }
}
