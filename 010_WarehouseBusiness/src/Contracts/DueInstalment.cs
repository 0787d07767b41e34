/*
 * Read model for a scheduled instalment that is due, filled by the data access provider through
 * DbColumn attributes. Besides its own schedule fields, the type carries contract header values
 * (code, partner, side, title, currency, location, generate-as and billing mode), so each row
 * holds what it needs without loading its contract.
 */
using System;
using System.Collections.Generic;

using Warehouse.Data;

namespace Warehouse.Business.Contracts
{
    // One instalment of a contract's schedule that has come due but hasn't been invoiced yet.
    public class DueInstalment
    {
        [DbColumn((DataField)1282)]
        public long Id { get; set; }
        [DbColumn((DataField)1283)]
        public long ContractId { get; set; }
        [DbColumn((DataField)1284)]
        public int Seq { get; set; }
        [DbColumn((DataField)1241, 50)]
        public string ContractCode { get; set; } = string.Empty;
        [DbColumn((DataField)1243)]
        public long PartnerId { get; set; }
        /// <summary>
        /// Customer is only the initial value, and the mapped column value replaces it when a row
        /// is loaded.
        /// </summary>
        [DbColumn((DataField)1242)]
        public ContractSide Side { get; set; } = ContractSide.Customer;
        [DbColumn((DataField)1245, 255)]
        public string ContractTitle { get; set; } = string.Empty;
        [DbColumn((DataField)1246)]
        public long CurrencyId { get; set; }
        [DbColumn((DataField)1247)]
        public long? LocationId { get; set; }
        [DbColumn((DataField)1259)]
        public ContractGenerateAs GenerateAs { get; set; }
        [DbColumn((DataField)1253)]
        public ContractBillingMode BillingMode { get; set; }
        [DbColumn((DataField)1285)]
        public ContractScheduleKind Kind { get; set; }
        [DbColumn((DataField)1286)]
        public DateTime? PeriodStart { get; set; }
        [DbColumn((DataField)1287)]
        public DateTime? PeriodEnd { get; set; }
        [DbColumn((DataField)1288)]
        public DateTime DueDate { get; set; }
        [DbColumn((DataField)1289, 500)]
        public string Description { get; set; } = string.Empty;
        [DbColumn((DataField)1290)]
        public decimal Amount { get; set; }

        /// <summary>
        /// The time part of date is dropped before the query, so any time on the same day gives the
        /// same set. The provider's result is copied into a new List.
        /// </summary>
        public static List<DueInstalment> Through(DateTime date)
        {
            return new List<DueInstalment>(BusinessDomain.DataAccessProvider.GetDueContractSchedule<DueInstalment>(date.Date));
        }
    }
}
