/*
 * Enumerations for the accounting code: account nature and type, amount kinds, statement line
 * kinds and sections, chart editions, economic actors, approval states, investigations, periods,
 * posting legs, runs and statements. Every member has an explicit number, so reordering members
 * never changes its value.
 */
namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// NotSet is 0, so a default or uninitialised field of this type reads as NotSet.
    /// </summary>
    public enum AccountNature
    {
        NotSet = 0,
        Debit = 1,
        Credit = 2,
        Mixed = 3
    }

    public enum AccountType
    {
        NotSet = 0,
        Asset = 1,
        Liability = 2,
        Equity = 3,
        Income = 4,
        Expense = 5
    }

    /// <summary>
    /// Values 5 to 13 are all payroll amounts; 13 is added after 12 rather than placed beside the
    /// employer cost at 8.
    /// </summary>
    public enum AmountKind
    {
        NotSet = 0,
        Gross = 1,
        Net = 2,
        Vat = 3,
        Cost = 4,
        PayrollGross = 5,
        PayrollDeductions = 6,
        PayrollNet = 7,
        PayrollEmployerCost = 8,
        PayrollVacationProvision = 9,
        PayrollSubsidyProvision = 10,
        PayrollLaborTax = 11,
        PayrollSocialSecurity = 12,
        PayrollEmployerCostUnassigned = 13
    }

    /// <summary>
    /// Detail is 0, so a default value of this type is a detail line.
    /// </summary>
    public enum BsKind
    {
        Detail = 0,
        Subtotal = 1,
        Total = 2,
        Result = 3
    }

    public enum BsSection
    {
        Asset = 0,
        Liability = 1,
        Equity = 2
    }

    /// <summary>
    /// Order95of1992 is set to Res494, so both names are 0 and compare equal. Code cannot tell them
    /// apart at run time, and a switch cannot list both as separate cases.
    /// </summary>
    public enum ChartEdition
    {
        Res494 = 0,
        Order95of1992 = Res494,
        Proposal2026 = 1
    }

    public enum EconomicActor
    {
        NotSet = 0,
        WithinOrganism = 1,
        OutsideOrganism = 2,
        Abroad = 3,
        WithinBusinessGroup = 4,
        NaturalPerson = 5,
        SelfEmployed = 6,
        PrivateCompany = 7,
        StateCompany = 8,
        MixedCompany = 9,
        AgriculturalProductionCooperative = 10,
        CreditAndServicesCooperative = 11,
        BasicCooperativeProductionUnit = 12,
        IndependentFarmer = 13,
        NonAgriculturalCooperative = 14,
        Other = 15
    }

    public enum FileApprovalState
    {
        NotRequested = 0,
        Pending = 1,
        Approved = 2,
        Rejected = 3
    }

    /// <summary>
    /// Detail is 0, so a default value of this type is a detail line.
    /// </summary>
    public enum FpKind
    {
        Detail = 0,
        Subtotal = 1
    }

    /// <summary>
    /// Other is 0, so a default value of this type falls on Other.
    /// </summary>
    public enum InvestigationDocumentKind
    {
        Other = 0,
        CountEvidence = 1,
        OriginVoucher = 2,
        MeasuresCertification = 3,
        BoardMinute = 4,
        Complaint = 5,
        LiabilityRecord = 6,
        ThirdPartyCertification = 7,
        InvestigationReport = 8
    }

    /// <summary>
    /// No member is 0, so a default or uninitialised value of this type matches none of its names.
    /// </summary>
    public enum InvestigationKind
    {
        Shortage = 1,
        Surplus = 2,
        Loss = 3
    }

    /// <summary>
    /// Numbering starts at 1, so a default value of 0 names no resolution.
    /// </summary>
    public enum InvestigationResolution
    {
        Expense = 1,
        Responsible = 2,
        Income = 3
    }

    /// <summary>
    /// Numbering starts at 1, so a default value of 0 names no status.
    /// </summary>
    public enum InvestigationStatus
    {
        Open = 1,
        Resolved = 2,
        Voided = 3
    }

    /// <summary>
    /// Numbering starts at 1, so a default value of 0 names no subject.
    /// </summary>
    public enum InvestigationSubject
    {
        Inventory = 1,
        FixedAsset = 2,
        Cash = 3,
        Receivable = 4,
        Payable = 5,
        PriorYearError = 6,
        Other = 7
    }

    /// <summary>The lifecycle of a <see cref="AccountingPeriod"/>.</summary>
    public enum PeriodStatus
    {
        /// <summary>The period accepts postings.</summary>
        Open = 0,

        /// <summary>The period is closed.</summary>
        Closed = 1,

        /// <summary>The period is locked.</summary>
        Locked = 2
    }

    /// <summary>
    /// NotSet is 0, so a line whose leg was never assigned reads as NotSet, not as Debit.
    /// </summary>
    public enum PostingLeg
    {
        NotSet = 0,
        Debit = 1,
        Credit = 2
    }

    /// <summary>
    /// Running is 0, so a default run status is Running.
    /// </summary>
    public enum PostingRunStatus
    {
        Running = 0,
        Completed = 1,
        Failed = 2
    }

    public enum StatementStatus
    {
        Open = 0,
        Reconciled = 1
    }
}
