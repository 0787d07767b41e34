/*
 * Defines the stored records of an agreement: the contract header, its priced rows, its billing
 * schedule entries and its event log. The rows, entries and events link back to the header through
 * their ContractId. Each property marked with DbColumn maps to the named DataField column, while
 * unmarked ones such as IsEditable and Total are computed on read. All reads and writes go through
 * BusinessDomain.DataAccessProvider: static finders return lazy lists or single records, and the
 * instance commit methods hand the whole object to it. ContractBilling turns rows and schedule
 * entries into instalment lines, and ContractLifecycle rules which Status may follow which.
 */
using System;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// The master record of an agreement with a customer or a vendor. It holds what has
    /// been agreed (the <see cref="ContractLine"/> rows), when it is in force (the dates
    /// and the status) and how it is billed.
    /// </summary>
    public class Contract
    {
        /// <summary>
        /// Starts at -1 and keeps it until the Id setter runs, so a freshly constructed Contract
        /// carries -1 when first handed to CommitChanges.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.ctContract)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// ContractBilling.NoteFor opens each instalment note with a contract code, or uses the
        /// code alone when the entry has no period and no description.
        /// </summary>
        [DbColumn(DataField.ctContractCode ,50)]
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to Customer; Find filters on it by its integer value.
        /// </summary>
        [DbColumn(DataField.ctContractSide)]
        public ContractSide Side { get; set; } = ContractSide.Customer;

        [DbColumn(DataField.ctContractPartnerID)]
        public long PartnerId { get; set; }

        /// <summary>The opportunity the agreement was won with — a contract may also be
        /// entered with no opportunity behind it.</summary>
        [DbColumn(DataField.ctContractOpportunityID)]
        public long? OpportunityId { get; set; }

        [DbColumn(DataField.ctContractTitle ,255)]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// ContractTariff maps this same column, so a tariff row carries the currency of the
        /// agreement it came from.
        /// </summary>
        [DbColumn(DataField.ctContractCurrencyID)]
        public long CurrencyId { get; set; }

        [DbColumn(DataField.ctContractLocationID)]
        public long? LocationId { get; set; }

        [DbColumn(DataField.ctContractStartDate)]
        public DateTime StartDate { get; set; }

        [DbColumn(DataField.ctContractEndDate)]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// A new object starts with 30 notice days, manual renewal, periods of 1 Month, and sales
        /// orders as the generated document.
        /// </summary>
        [DbColumn(DataField.ctContractNoticeDays)]
        public int NoticeDays { get; set; } = 30;

        [DbColumn(DataField.ctContractRenewal)]
        public ContractRenewal Renewal { get; set; } = ContractRenewal.Manual;

        /// <summary>
        /// Not initialized, so a new object holds the enum's default value;
        /// ContractLifecycle.CanMove decides which Status may follow this one, and only Active
        /// counts as in force.
        /// </summary>
        [DbColumn(DataField.ctContractStatus)]
        public ContractStatus Status { get; set; }

        /// <summary>
        /// ContractLifecycle.ApprovalAmount returns 0 for None without building the schedule at
        /// all.
        /// </summary>
        [DbColumn(DataField.ctContractBillingMode)]
        public ContractBillingMode BillingMode { get; set; }

        [DbColumn(DataField.ctContractPeriodUnit)]
        public ContractPeriodUnit PeriodUnit { get; set; } = ContractPeriodUnit.Month;

        [DbColumn(DataField.ctContractPeriodCount)]
        public int PeriodCount { get; set; } = 1;

        [DbColumn(DataField.ctContractBillingDay)]
        public int BillingDay { get; set; }

        [DbColumn(DataField.ctContractGenerateAs)]
        public ContractGenerateAs GenerateAs { get; set; } = ContractGenerateAs.SalesOrder;

        [DbColumn(DataField.ctContractBillingTiming)]
        public ContractBillingTiming BillingTiming { get; set; }

        [DbColumn(DataField.ctContractProrate)]
        public bool Prorate { get; set; }

        /// <summary>Payment term for the generated invoice, in days.</summary>
        [DbColumn(DataField.ctContractPaymentDays)]
        public int? PaymentDays { get; set; }

        [DbColumn(DataField.ctContractNote, 2000)]
        public string Note { get; set; }

        [DbColumn(DataField.ctContractClauses)]
        public string Clauses { get; set; }

        [DbColumn(DataField.ctContractCreatedBy)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.ctContractCreatedAt)]
        public DateTime CreatedAt { get; set; }

        [DbColumn(DataField.ctContractUpdatedAt)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>The person who changed the agreement last.</summary>
        [DbColumn(DataField.ctContractUserID)]
        public long UserId { get; set; }

        [DbColumn(DataField.ctContractActivatedAt)]
        public DateTime? ActivatedAt { get; set; }

        [DbColumn(DataField.ctContractTerminatedAt)]
        public DateTime? TerminatedAt { get; set; }

        [DbColumn(DataField.ctContractTerminationReason, 500)]
        public string TerminationReason { get; set; }

        /// <summary>Only a draft may be changed.</summary>
        public bool IsEditable => Status == ContractStatus.Draft;

        /// <summary>
        /// Hands the object to the provider's add-or-update call and returns the same instance, so
        /// a caller can chain on it.
        /// </summary>
        public Contract CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateContract(this);
            return this;
        }

        /// <summary>
        /// Nullable side and status become their integer values; leaving out all three arguments
        /// passes -1 for each.
        /// </summary>
        public static LazyListModel<Contract> Find(ContractSide? side = null, ContractStatus? status = null, long partnerId = -1)
        {
            // A -1 for side, status or partner means no filter on it.
            return BusinessDomain.DataAccessProvider.GetContracts<Contract>(
                side.HasValue ? (int)side.Value : -1,
                status.HasValue ? (int)status.Value : -1,
                partnerId);
        }

        public static Contract GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetContractById<Contract>(id);
        }

        public static Contract GetByOpportunity(long opportunityId)
        {
            return BusinessDomain.DataAccessProvider.GetContractByOpportunity<Contract>(opportunityId);
        }

        /// <summary>Removes the agreement.</summary>
        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteContract(id);
        }
    }

    /// <summary>
    /// One row of the agreement — what is billed, at which quantity, price and discount.
    /// </summary>
    public class ContractLine
    {
        /// <summary>
        /// Starts at -1 until the Id setter assigns it.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.ctContractLine)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.ctContractLineContractID)]
        public long ContractId { get; set; }

        [DbColumn(DataField.ctContractLineSeq)]
        public int Seq { get; set; }

        /// <summary>
        /// Defaults to Recurring. ContractBilling.LinesFor bills Recurring rows against Period
        /// entries and OneOff rows against Milestone entries; rows of any other kind never take
        /// part there.
        /// </summary>
        [DbColumn(DataField.ctContractLineKind)]
        public ContractLineKind Kind { get; set; } = ContractLineKind.Recurring;

        /// <summary>
        /// LinesFor skips rows without a GoodId, just as it skips inactive rows and rows whose
        /// Quantity is zero or below.
        /// </summary>
        [DbColumn(DataField.ctContractLineGoodID)]
        public long? GoodId { get; set; }

        [DbColumn(DataField.ctContractLineDescription, 500)]
        public string Description { get; set; } = string.Empty;

        [DbColumn(DataField.ctContractLineQuantity)]
        public double Quantity { get; set; } = 1d;

        [DbColumn(DataField.ctContractLinePrice)]
        public decimal Price { get; set; }

        /// <summary>
        /// A percentage: 15 takes 15% off. Total uses it as stored, while LinesFor clamps it to
        /// 0..100 before pricing an instalment line.
        /// </summary>
        [DbColumn(DataField.ctContractLineDiscount)]
        public double Discount { get; set; }

        [DbColumn(DataField.ctContractLineValidFrom)]
        public DateTime? ValidFrom { get; set; }

        [DbColumn(DataField.ctContractLineValidTo)]
        public DateTime? ValidTo { get; set; }

        [DbColumn(DataField.ctContractLineIsActive)]
        public bool IsActive { get; set; } = true;

        [DbColumn(DataField.ctContractLineMinQuantity)]
        public double MinQuantity { get; set; }

        /// <summary>The amount of the row — quantity times price, less the
        /// <see cref="Discount"/> percentage, rounded to cents.</summary>
        public decimal Total
        {
            get
            {
                // Quantity is a double and is converted to decimal first, so the multiplication
                // and the discount run in decimal arithmetic.
                decimal sum = (decimal)Quantity * Price;
                // Example: Quantity 3, Price 10.00, Discount 12.5 gives sum 30.00, less 3.75, so
                // 26.25; a raw result of 10.005 would become 10.01, as midpoints round away from
                // zero.
                return Math.Round(sum - (sum * (decimal)Discount / 100), 2, MidpointRounding.AwayFromZero);
            }
        }

        public static LazyListModel<ContractLine> GetForContract(long contractId)
        {
            return BusinessDomain.DataAccessProvider.GetContractLines<ContractLine>(contractId);
        }
    }

    /// <summary>
    /// One entry of the schedule — a billing period or a milestone. It knows its amount
    /// and, once generated, the document created from it.
    /// </summary>
    public class ContractScheduleEntry
    {
        /// <summary>
        /// Starts at -1 until the Id setter assigns it.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.ctContractScheduleID)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.ctScheduleContractID)]
        public long ContractId { get; set; }

        [DbColumn(DataField.ctScheduleSeq)]
        public int Seq { get; set; }

        /// <summary>
        /// Defaults to Period; LinesFor prices a Milestone from the OneOff rows and any other kind
        /// from the Recurring rows.
        /// </summary>
        [DbColumn(DataField.ctScheduleKind)]
        public ContractScheduleKind Kind { get; set; } = ContractScheduleKind.Period;

        [DbColumn(DataField.ctSchedulePeriodStart)]
        public DateTime? PeriodStart { get; set; }

        /// <summary>
        /// NoteFor shows the day before PeriodEnd as the last day covered, and falls back to
        /// Description unless both PeriodStart and PeriodEnd are set.
        /// </summary>
        [DbColumn(DataField.ctSchedulePeriodEnd)]
        public DateTime? PeriodEnd { get; set; }

        [DbColumn(DataField.ctScheduleDueDate)]
        public DateTime DueDate { get; set; }

        [DbColumn(DataField.ctScheduleDescription, 500)]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// LinesFor scales every row's net price by Amount divided by the rows' summed Total: 500
        /// over rows totalling 1000 halves each net price. An Amount of zero or less yields no
        /// lines. ApprovalAmount sums Amount over the built schedule.
        /// </summary>
        [DbColumn(DataField.ctScheduleAmount)]
        public decimal Amount { get; set; }

        [DbColumn(DataField.ctScheduleSharePercent)]
        public double SharePercent { get; set; }

        [DbColumn(DataField.ctScheduleStatus)]
        public ContractScheduleStatus Status { get; set; }

        /// <summary>The type of the document created from the entry, once it has been
        /// created — empty while it has not been created.</summary>
        [DbColumn(DataField.ctScheduleGeneratedOperType)]
        public int? GeneratedOperType { get; set; }

        [DbColumn(DataField.ctScheduleGeneratedAcct)]
        public long? GeneratedAcct { get; set; }

        [DbColumn(DataField.ctScheduleGeneratedAt)]
        public DateTime? GeneratedAt { get; set; }

        [DbColumn(DataField.ctScheduleGeneratedBy)]
        public long? GeneratedBy { get; set; }

        [DbColumn(DataField.ctScheduleNote, 500)]
        public string Note { get; set; }

        /// <summary>
        /// Same pattern as Contract.CommitChanges: add-or-update through the provider, then the
        /// same instance back.
        /// </summary>
        public ContractScheduleEntry CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateContractScheduleEntry(this);
            return this;
        }

        public static LazyListModel<ContractScheduleEntry> GetForContract(long contractId)
        {
            return BusinessDomain.DataAccessProvider.GetContractSchedule<ContractScheduleEntry>(contractId);
        }

        public static ContractScheduleEntry GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetContractScheduleEntryById<ContractScheduleEntry>(id);
        }
    }

    /// <summary>
    /// One action of the lifecycle, kept as the log of the agreement.
    /// </summary>
    public class ContractEvent
    {
        /// <summary>
        /// Starts at -1 until the Id setter assigns it.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.ctContractEvent)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.ctEventContractID)]
        public long ContractId { get; set; }

        [DbColumn(DataField.ctEventKind)]
        public ContractEventKind Kind { get; set; }

        [DbColumn(DataField.ctEventAt)]
        public DateTime At { get; set; }

        [DbColumn(DataField.ctEventUserID)]
        public long UserId { get; set; }

        [DbColumn(DataField.ctEventNote, 1000)]
        public string Note { get; set; }

        [DbColumn(DataField.ctEventData)]
        public string Data { get; set; }

        /// <summary>
        /// Calls the provider's add method and returns nothing, unlike the CommitChanges methods of
        /// the other records.
        /// </summary>
        public void Commit()
        {
            BusinessDomain.DataAccessProvider.AddContractEvent(this);
        }

        public static LazyListModel<ContractEvent> GetForContract(long contractId)
        {
            return BusinessDomain.DataAccessProvider.GetContractEvents<ContractEvent>(contractId);
        }
    }
}
