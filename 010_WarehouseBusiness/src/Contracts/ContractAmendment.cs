/*
 * Maps one contract amendment record to its database columns through DbColumn attributes and reads
 * and saves it through BusinessDomain.DataAccessProvider. CommitChanges saves the instance it is
 * called on and returns it, and the static GetForContract and GetById methods load amendments by
 * contract or by their own id.
 */
using System;

using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Contracts
{
    // One entry in a contract's amendment trail - each change to its shape (header terms or a line) is
    // recorded here with a Before/After JSON snapshot pair, so the full sequence reads forward or back.
    public class ContractAmendment
    {
        /// <summary>
        /// The backing field starts at -1, so a newly constructed amendment reports Id -1 until the
        /// provider or a caller assigns one.
        /// </summary>
        private long id = -1;

        public ContractAmendment() {}

        [DbColumn((DataField)1321)]
        public long Id { get => id; set { id = value; } }
        [DbColumn((DataField)1322)]
        public long ContractId { get; set; }
        [DbColumn((DataField)1323)]
        public int Seq { get; set; }
        [DbColumn((DataField)1324)]
        public DateTime AmendedAt { get; set; }
        [DbColumn((DataField)1325, 1000)]
        public string Description { get; set; } = string.Empty;
        [DbColumn((DataField)1326)]
        public string Before { get; set; }
        [DbColumn((DataField)1327)]
        public string After { get; set; }
        [DbColumn((DataField)1328)]
        public ContractAmendmentStatus Status { get; set; }
        [DbColumn((DataField)1329)]
        public long UserId { get; set; }
        [DbColumn((DataField)1330)]
        public DateTime? AppliedAt { get; set; }
        [DbColumn((DataField)1331)]
        public long? AppliedBy { get; set; }

        /// <summary>
        /// Passes this same instance to AddUpdateContractAmendment and returns it so calls can be
        /// chained; nothing is validated or defaulted here first.
        /// </summary>
        public ContractAmendment CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateContractAmendment(this);

            return this;
        }

        /// <summary>
        /// Returns the provider's lazy list for the one contract; no ordering or filtering is
        /// applied in this method.
        /// </summary>
        public static LazyListModel<ContractAmendment> GetForContract(long contractId)
        {
            return BusinessDomain.DataAccessProvider.GetContractAmendments<ContractAmendment>(contractId);
        }

        public static ContractAmendment GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetContractAmendmentById<ContractAmendment>(id);
        }
    }
}
