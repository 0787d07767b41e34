/*
 * Records one use of a contract rate on a document line: which contract and contract row supplied
 * it, for which partner and good, on which line of which document, at what quantity and date, and
 * who applied it and when. Price holds the price sold at and ListPrice the list price it is
 * compared with, and Overridden marks lines where the operator changed the rate. The class only
 * reads: GetForContract fetches the lazy list of uses for one contract through
 * BusinessDomain.DataAccessProvider.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Contracts
{
    public class ContractApplication
    {
        /// <summary>
        /// Starts at -1 until the Id setter assigns it.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.ctContractApplication)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.ctApplicationContractID)]
        public long ContractId { get; set; }

        [DbColumn(DataField.ctApplicationLineID)]
        public long LineId { get; set; }

        [DbColumn(DataField.ctApplicationPartnerID)]
        public long PartnerId { get; set; }

        [DbColumn(DataField.ctApplicationGoodID)]
        public long GoodId { get; set; }

        /// <summary>The document line the rate was applied on.</summary>
        [DbColumn(DataField.ctApplicationOperType)]
        public int OperType { get; set; }

        [DbColumn(DataField.ctApplicationAcct)]
        public long Acct { get; set; }

        [DbColumn(DataField.ctApplicationDetailSeq)]
        public int DetailSeq { get; set; }

        [DbColumn(DataField.ctApplicationOperDate)]
        public DateTime OperDate { get; set; }

        [DbColumn(DataField.ctApplicationQuantity)]
        public double Quantity { get; set; }

        /// <summary>The price the line was sold at.</summary>
        [DbColumn(DataField.ctApplicationPrice)]
        public decimal Price { get; set; }

        /// <summary>The list price the applied rate is compared with.</summary>
        [DbColumn(DataField.ctApplicationListPrice)]
        public decimal ListPrice { get; set; }

        /// <summary>Whether the operator changed the rate on that line.</summary>
        [DbColumn(DataField.ctApplicationOverridden)]
        public bool Overridden { get; set; }

        [DbColumn(DataField.ctApplicationUserID)]
        public long UserId { get; set; }

        [DbColumn(DataField.ctApplicationAppliedAt)]
        public DateTime AppliedAt { get; set; }

        public static LazyListModel<ContractApplication> GetForContract(long contractId)
        {
            return BusinessDomain.DataAccessProvider.GetContractApplications<ContractApplication>(contractId);
        }
    }
}
