/*
 * Enumerations for human resources: attendance, contract and document types, leave, staff
 * movements, pay frequency, payroll runs and types, punches, salary components and the vacation
 * ledger, plus the payroll calculator contract.
 */
namespace Warehouse.Business.Hr
{
    public enum AttendanceOrigin
    {
        Manual = 0,
        Computed = 1
    }

    public enum AttendanceStatus
    {
        NotSet = 0,
        Present = 1,
        Absent = 2,
        OnLeave = 3,
        Holiday = 4
    }

    public enum ContractType
    {
        NotSet = 0,
        Indefinite = 1,
        FixedTerm = 2,
        Temporary = 3
    }

    public enum EmployeeDocumentKind
    {
        NotSet = 0,
        Contract = 1,
        Degree = 2,
        Certificate = 3,
        Evaluation = 4,
        Movement = 5,
        Termination = 6,
        Other = 7
    }

    /// <summary>
    /// A calculator names its jurisdiction as a string and turns a PayrollContext into a
    /// PayrollCalculation.
    /// </summary>
    public interface IPayrollCalculator
    {
        string Jurisdiction { get; }

        PayrollCalculation Calculate( PayrollContext context );
    }

    /// <summary>
    /// Requested is 0, so a default or new leave reads as Requested.
    /// </summary>
    public enum LeaveStatus
    {
        Requested = 0,
        Approved = 1,
        Rejected = 2
    }

    public enum MovementKind
    {
        NotSet = 0,
        Hire = 1,
        Transfer = 2,
        Promotion = 3,
        PositionChange = 4,
        CategoryChange = 5,
        AreaChange = 6,
        Suspension = 7,
        Reinstatement = 8,
        Relocation = 9,
        Termination = 10,
        Other = 11
    }

    public enum PayFrequency
    {
        NotSet = 0,
        Monthly = 1,
        Biweekly = 2,
        Weekly = 3
    }

    /// <summary>
    /// Draft is 0, so a default run reads as Draft.
    /// </summary>
    public enum PayrollRunStatus
    {
        Draft = 0,
        Calculated = 1,
        Posted = 2
    }

    /// <summary>
    /// Values run 1 to 6 and then jump to 9 for Mixed. 7 and 8 are unused, and no member is 0.
    /// </summary>
    public enum PayrollType
    {
        Salaries = 1,
        Wages = 2,
        Vacations = 3,
        Leaves = 4,
        Subsidies = 5,
        Mobilised = 6,
        Mixed = 9
    }

    /// <summary>
    /// No member is 0, so a default value is neither In nor Out.
    /// </summary>
    public enum PunchDirection
    {
        In = 1,
        Out = 2
    }

    public enum SalaryCalculationMethod
    {
        NotSet = 0,
        FixedAmount = 1,
        PercentOfBase = 2,
        PerWorkedHour = 3,
        PerOvertimeHour = 4
    }

    public enum SalaryComponentKind
    {
        NotSet = 0,
        Earning = 1,
        EmployeeDeduction = 2,
        EmployerContribution = 3
    }

    public enum SalaryComponentRole
    {
        None = 0,
        VacationProvision = 1,
        SocialSecuritySubsidy = 2,
        LaborForceTax = 3,
        SocialSecurityContribution = 4
    }

    /// <summary>
    /// Values run 1 to 4 and then jump to 9 for Adjustment, with no 0 member.
    /// </summary>
    public enum VacationLedgerKind
    {
        Opening = 1,
        Accrual = 2,
        Taken = 3,
        Paid = 4,
        Adjustment = 9
    }
}
