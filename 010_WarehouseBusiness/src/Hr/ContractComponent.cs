/*
 * Links one salary component to one contract by their two Ids, with an amount and an active flag,
 * mapped to its table through DbColumn attributes.
 */
namespace Warehouse.Business.Hr
{
    using Warehouse.Data;
    using Warehouse.Data.Model;

    /// <summary>
    /// One salary component as it applies to a contract, with the amount that applies to it.
    /// </summary>
    public class ContractComponent
    {
        /// <summary>
        /// Starts at -1; Contract.ReplaceComponents resets it to -1 on every component it writes.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.ContractComponent1ID)]
        public long Id
        {
            get => this.id;
            set => this.id = value;
        }

        [DbColumn(DataField.ContractComponent2ContractID)]
        public long ContractId { get; set; }

        [DbColumn(DataField.ContractComponent3ComponentID)]
        public long ComponentId { get; set; }

        [DbColumn(DataField.ContractComponent4Amount)]
        public double Amount { get; set; }

        [DbColumn(DataField.ContractComponent5IsActive)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Returns rows for every contract; Contract.GetComponents returns only one contract's.
        /// </summary>
        public static LazyListModel<ContractComponent> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllHrContractComponents<ContractComponent>();
        }
    }
}
