/*
 * Maps an employee's employment contract to its table through DbColumn attributes, and routes
 * every load, save, delete and component change through BusinessDomain.DataAccessProvider. Static
 * methods find contracts by Id, by employee and date, or list them all. Instance methods save the
 * contract, test a date against its active flag and date range, and read or rebuild its component
 * rows. Both component methods key those rows by the contract's current Id value, which is -1 on a
 * contract that has not been given one.
 */
namespace Warehouse.Business.Hr
{
    using System;
    using Warehouse.Data;
    using Warehouse.Data.Model;

    public class Contract
    {
        /// <summary>
        /// Starts at -1, the value a newly constructed contract carries until one is assigned;
        /// GetComponents and ReplaceComponents use it as it stands.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.Contract1ID)]
        public long Id
        {
            get => this.id;
            set => this.id = value;
        }

        [DbColumn(DataField.Contract3Code, 50)]
        public string Code { get; set; } = string.Empty;

        [DbColumn(DataField.Contract2EmployeeID)]
        public long EmployeeId { get; set; }

        [DbColumn(DataField.Contract4CtypeID)]
        public ContractType ContractType { get; set; } = ContractType.Indefinite;

        /// <summary>The country's own contract classification the employee falls under.</summary>
        [DbColumn(DataField.Contract5ContractTypeID)]
        public long? ContractTypeId { get; set; }

        [DbColumn(DataField.Contract6DateFrom)]
        public DateTime DateFrom { get; set; } = DateTime.Today;

        [DbColumn(DataField.Contract7DateTo)]
        public DateTime? DateTo { get; set; }

        [DbColumn(DataField.Contract8BaseSalary)]
        public double BaseSalary { get; set; }

        [DbColumn(DataField.Contract9PayFrequency)]
        public PayFrequency PayFrequency { get; set; } = PayFrequency.Monthly;

        /// <summary>Ordinary hours per week; the basis for hour-based components and overtime.</summary>
        [DbColumn(DataField.Contract10WorkingHours)]
        public double WorkingHours { get; set; }

        [DbColumn(DataField.Contract11Note, 1000)]
        public string? Note { get; set; }

        [DbColumn(DataField.Contract12IsActive)]
        public bool IsActive { get; set; } = true;

        /// <summary>Whether this contract is in force on the given day.</summary>
        public bool CoversDate(DateTime date)
        {
            // An inactive contract covers no date at all. Only the calendar day is compared, so
            // time of day is ignored on both sides: a contract whose DateFrom is 09:00 on some day
            // already covers midnight of that day.
            if (!this.IsActive || date.Date < this.DateFrom.Date)
                return false;

            // Both ends are inclusive, so the day of DateTo is still covered. If DateTo falls
            // before DateFrom, no date passes both tests.
            if (this.DateTo.HasValue)
                return date.Date <= this.DateTo.Value.Date;

            // A null DateTo leaves the contract open-ended from DateFrom onward.
            return true;
        }

        public Contract CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateHrContract(this);
            return this;
        }

        public static LazyListModel<Contract> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllHrContracts<Contract>();
        }

        public static Contract? GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetHrContractById<Contract>(id);
        }

        public static Contract? GetForDate(long employeeId, DateTime date)
        {
            return BusinessDomain.DataAccessProvider.GetHrContractForDate<Contract>(employeeId, date);
        }

        public static DeletePermission RequestDelete(long id)
        {
            return BusinessDomain.DataAccessProvider.CanDeleteHrContract(id);
        }

        /// <summary>
        /// Deletes without consulting RequestDelete; a caller that needs the DeletePermission asks
        /// for it first.
        /// </summary>
        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteHrContract(id);
        }

        /// <summary>The components this contract carries.</summary>
        public LazyListModel<ContractComponent> GetComponents()
        {
            return BusinessDomain.DataAccessProvider.GetHrContractComponents<ContractComponent>(this.Id);
        }

        /// <summary>Replaces the contract's components wholesale, in one transaction.</summary>
        public void ReplaceComponents(System.Collections.Generic.IEnumerable<ContractComponent> components)
        {
            DataProvider provider = BusinessDomain.DataAccessProvider;

            using (DbTransaction transaction = new DbTransaction(provider))
            {
                // This contract's existing component rows go first, so the result holds exactly
                // the supplied components; an empty sequence leaves the contract with none.
                provider.DeleteHrContractComponents(this.Id);

                foreach (ContractComponent component in components)
                {
                    // The caller's objects are changed in place: each Id is set back to -1, the
                    // value of a newly constructed component, and ContractId is pointed at this
                    // contract, whatever either held before.
                    component.Id = -1;
                    component.ContractId = this.Id;
                    provider.AddUpdateHrContractComponent(component);
                }

                // Reached only after every row is written; if the delete or any write throws, the
                // transaction is disposed without Complete having been called. A null sequence
                // throws in the foreach after the delete was issued, so it too stops before
                // Complete.
                transaction.Complete();
            }
        }
    }
}
