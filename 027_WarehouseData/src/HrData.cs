using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Human resources: departments, positions, employees and their PINs, shifts, leave, attendance,
/// contracts and their pay components, payroll runs with their payslips, and the punch clock.
/// </summary>
public abstract partial class DataProvider
{
    #region Organisation

    public void AddUpdateHrDepartment(object department) => SaveEntity("hr_departments", department);
    public LazyListModel<T> GetAllHrDepartments<T>() => GetEntities<T>("hr_departments", orderBy: "Code, ID");
    public DeletePermission CanDeleteHrDepartment(long id) => DeletePermissionByReferences(id, "hr_employees.DepartmentId");
    public void DeleteHrDepartment(long id) => DeleteEntity("hr_departments", id);

    public void AddUpdateHrPosition(object position) => SaveEntity("hr_positions", position);
    public LazyListModel<T> GetAllHrPositions<T>() => GetEntities<T>("hr_positions", orderBy: "Code, ID");
    public DeletePermission CanDeleteHrPosition(long id) => DeletePermissionByReferences(id, "hr_employees.PositionId");
    public void DeleteHrPosition(long id) => DeleteEntity("hr_positions", id);

    public void AddUpdateHrShift(object shift) => SaveEntity("hr_shifts", shift);
    public LazyListModel<T> GetAllHrShifts<T>() => GetEntities<T>("hr_shifts", orderBy: "Name, ID");
    public DeletePermission CanDeleteHrShift(long id) => DeletePermissionByReferences(id, "hr_employees.ShiftId");
    public void DeleteHrShift(long id) => DeleteEntity("hr_shifts", id);

    #endregion

    #region Employees

    public void AddUpdateHrEmployee(object employee) => SaveEntity("hr_employees", employee);
    public LazyListModel<T> GetAllHrEmployees<T>() => GetEntities<T>("hr_employees", orderBy: "Code, ID");
    public T GetHrEmployeeById<T>(long id) => GetEntityById<T>("hr_employees", id);

    /// <summary>An employee stays while contracts, attendance, leave, punches or payslips refer to them.</summary>
    public DeletePermission CanDeleteHrEmployee(long id) => DeletePermissionByReferences(id,
        "hr_contracts.EmployeeId", "hr_attendance.EmployeeId", "hr_leave.EmployeeId", "hr_punches.EmployeeId", "hr_payslips.EmployeeId");

    public void DeleteHrEmployee(long id) => DeleteEntity("hr_employees", id);

    /// <summary>Stores the employee's PIN hash; null clears it.</summary>
    public void SetHrEmployeePinHash(long employeeId, string pinHash) =>
        ExecuteNonQuery("UPDATE hr_employees SET PinHash = @hash WHERE ID = @id", new DbParam("hash", pinHash), new DbParam("id", employeeId));

    public List<long> GetHrEmployeeIdsWithPin() =>
        ExecuteList<long>("SELECT ID FROM hr_employees WHERE PinHash IS NOT NULL AND PinHash <> '' ORDER BY ID");

    /// <summary>The id, first name, last name and PIN hash of the employee with the code; null when there is none.</summary>
    public ObjectsContainer<long, string, string, string> GetHrEmployeePinDataByCode(string code) =>
        ExecuteObject<ObjectsContainer<long, string, string, string>>(
            "SELECT ID, FirstName, LastName, PinHash FROM hr_employees WHERE Code = @code ORDER BY ID", new DbParam("code", code));

    #endregion

    #region Leave and attendance

    public void AddUpdateHrLeaveType(object leaveType) => SaveEntity("hr_leave_types", leaveType);
    public LazyListModel<T> GetAllHrLeaveTypes<T>() => GetEntities<T>("hr_leave_types", orderBy: "Code, ID");
    public DeletePermission CanDeleteHrLeaveType(long id) => DeletePermissionByReferences(id, "hr_leave.LeaveTypeId");
    public void DeleteHrLeaveType(long id) => DeleteEntity("hr_leave_types", id);

    public void AddUpdateHrLeave(object leave) => SaveEntity("hr_leave", leave);
    public LazyListModel<T> GetAllHrLeave<T>() => GetEntities<T>("hr_leave", orderBy: "DateFrom, ID");

    /// <summary>The leave that shares at least one day with the inclusive range.</summary>
    public LazyListModel<T> GetHrLeaveOverlapping<T>(DateTime dateFrom, DateTime dateTo) =>
        GetEntities<T>("hr_leave", "DateFrom < @next AND DateTo >= @from", "DateFrom, ID",
            new DbParam("from", dateFrom.Date), new DbParam("next", dateTo.Date.AddDays(1)));

    public void DeleteHrLeave(long id) => DeleteEntity("hr_leave", id);

    public void AddUpdateHrAttendance(object attendance) => SaveEntity("hr_attendance", attendance);

    /// <summary>The employee's attendance row of the day, or null.</summary>
    public T GetHrAttendanceRow<T>(long employeeId, DateTime date) =>
        GetEntity<T>("hr_attendance", "EmployeeId = @employee AND `Date` >= @from AND `Date` < @next",
            new DbParam("employee", employeeId), new DbParam("from", date.Date), new DbParam("next", date.Date.AddDays(1)));

    /// <summary>The attendance of the days of the inclusive range.</summary>
    public LazyListModel<T> GetHrAttendance<T>(DateTime dateFrom, DateTime dateTo) =>
        GetEntities<T>("hr_attendance", "`Date` >= @from AND `Date` < @next", "`Date`, EmployeeId, ID",
            new DbParam("from", dateFrom.Date), new DbParam("next", dateTo.Date.AddDays(1)));

    /// <summary>Per employee of the inclusive range: the employee, the hours worked and the overtime hours.</summary>
    public LazyListModel<ObjectsContainer<long, double, double>> GetHrAttendanceTotals(DateTime dateFrom, DateTime dateTo) =>
        new(() => ExecuteList<ObjectsContainer<long, double, double>>(
            "SELECT EmployeeId, SUM(Hours), SUM(OvertimeHours) FROM hr_attendance WHERE `Date` >= @from AND `Date` < @next GROUP BY EmployeeId ORDER BY EmployeeId",
            new DbParam("from", dateFrom.Date), new DbParam("next", dateTo.Date.AddDays(1))));

    public void DeleteHrAttendance(long id) => DeleteEntity("hr_attendance", id);

    #endregion

    #region Contracts and pay

    public void AddUpdateHrContract(object contract) => SaveEntity("hr_contracts", contract);
    public LazyListModel<T> GetAllHrContracts<T>() => GetEntities<T>("hr_contracts", orderBy: "DateFrom, ID");
    public T GetHrContractById<T>(long id) => GetEntityById<T>("hr_contracts", id);

    /// <summary>The employee's active contract in force on the day; the latest one when several are.</summary>
    public T GetHrContractForDate<T>(long employeeId, DateTime date) =>
        GetEntities<T>("hr_contracts", "EmployeeId = @employee AND IsActive = 1 AND DateFrom < @next AND (DateTo IS NULL OR DateTo >= @day)",
            "DateFrom DESC, ID DESC", new DbParam("employee", employeeId), new DbParam("day", date.Date), new DbParam("next", date.Date.AddDays(1)))
        .FirstOrDefault();

    public DeletePermission CanDeleteHrContract(long id) => DeletePermissionByReferences(id, "hr_payslips.ContractId");

    /// <summary>Deletes the contract with its components.</summary>
    public void DeleteHrContract(long id)
    {
        using var transaction = new DbTransaction(this);
        DeleteHrContractComponents(id);
        DeleteEntity("hr_contracts", id);
        transaction.Complete();
    }

    public void AddUpdateHrContractComponent(object component) => SaveEntity("hr_contract_components", component);
    public LazyListModel<T> GetAllHrContractComponents<T>() => GetEntities<T>("hr_contract_components");
    public LazyListModel<T> GetHrContractComponents<T>(long contractId) =>
        GetEntities<T>("hr_contract_components", "ContractId = @contract", "ID", new DbParam("contract", contractId));
    public void DeleteHrContractComponents(long contractId) =>
        ExecuteNonQuery("DELETE FROM hr_contract_components WHERE ContractId = @contract", new DbParam("contract", contractId));

    public void AddUpdateHrSalaryComponent(object component) => SaveEntity("hr_salary_components", component);
    public LazyListModel<T> GetAllHrSalaryComponents<T>() => GetEntities<T>("hr_salary_components", orderBy: "Code, ID");
    public DeletePermission CanDeleteHrSalaryComponent(long id) =>
        DeletePermissionByReferences(id, "hr_contract_components.ComponentId", "hr_payslip_lines.ComponentId");
    public void DeleteHrSalaryComponent(long id) => DeleteEntity("hr_salary_components", id);

    public void AddUpdateHrPayrollRun(object run) => SaveEntity("hr_payroll_runs", run);
    public LazyListModel<T> GetAllHrPayrollRuns<T>() => GetEntities<T>("hr_payroll_runs", orderBy: "PeriodFrom DESC, ID DESC");
    public T GetHrPayrollRunById<T>(long id) => GetEntityById<T>("hr_payroll_runs", id);

    /// <summary>Deletes the run with its payslips.</summary>
    public void DeleteHrPayrollRun(long id)
    {
        using var transaction = new DbTransaction(this);
        DeleteHrPayslipsForRun(id);
        DeleteEntity("hr_payroll_runs", id);
        transaction.Complete();
    }

    public long InsertHrPayslip(object payslip) => InsertEntity("hr_payslips", payslip);
    public void InsertHrPayslipLine(object line) => InsertEntity("hr_payslip_lines", line);
    public LazyListModel<T> GetHrPayslips<T>(long runId) => GetEntities<T>("hr_payslips", "RunId = @run", "ID", new DbParam("run", runId));
    public LazyListModel<T> GetHrPayslipLines<T>(long payslipId) =>
        GetEntities<T>("hr_payslip_lines", "PayslipId = @payslip", "`LineNo`, ID", new DbParam("payslip", payslipId));
    public LazyListModel<T> GetHrPayslipLinesForRun<T>(long runId) =>
        GetEntities<T>("hr_payslip_lines", "PayslipId IN (SELECT ID FROM hr_payslips WHERE RunId = @run)", "PayslipId, `LineNo`, ID", new DbParam("run", runId));

    /// <summary>Deletes the run's payslips with their lines.</summary>
    public void DeleteHrPayslipsForRun(long runId)
    {
        var run = new DbParam("run", runId);
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM hr_payslip_lines WHERE PayslipId IN (SELECT ID FROM hr_payslips WHERE RunId = @run)", run);
        ExecuteNonQuery("DELETE FROM hr_payslips WHERE RunId = @run", run);
        transaction.Complete();
    }

    #endregion

    #region Punch clock

    public void AddUpdateHrPunchPoint(object point) => SaveEntity("hr_punch_points", point);
    public LazyListModel<T> GetAllHrPunchPoints<T>() => GetEntities<T>("hr_punch_points", orderBy: "Name, ID");
    public T GetHrPunchPointByToken<T>(string token) => GetEntity<T>("hr_punch_points", "Token = @token", new DbParam("token", token));
    public DeletePermission CanDeleteHrPunchPoint(long id) => DeletePermissionByReferences(id, "hr_punches.PointId");
    public void DeleteHrPunchPoint(long id) => DeleteEntity("hr_punch_points", id);

    public void AddHrPunch(object punch) => InsertEntity("hr_punches", punch);

    /// <summary>The punches of the inclusive range of moments.</summary>
    public LazyListModel<T> GetHrPunches<T>(DateTime momentFrom, DateTime momentTo) =>
        GetEntities<T>("hr_punches", "Moment >= @from AND Moment <= @to", "Moment, ID", new DbParam("from", momentFrom), new DbParam("to", momentTo));

    public LazyListModel<T> GetHrPunchesForEmployee<T>(long employeeId, DateTime momentFrom, DateTime momentTo) =>
        GetEntities<T>("hr_punches", "EmployeeId = @employee AND Moment >= @from AND Moment <= @to", "Moment, ID",
            new DbParam("employee", employeeId), new DbParam("from", momentFrom), new DbParam("to", momentTo));

    /// <summary>Stores the punch's photo in place of any it had, and drops the photos taken before <paramref name="purgeBefore"/>.</summary>
    public void AddHrPunchPhoto(long punchId, byte[] photo, DateTime takenAt, DateTime purgeBefore)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM hr_punch_photos WHERE CreatedAt < @before OR PunchId = @punch", new DbParam("before", purgeBefore), new DbParam("punch", punchId));
        ExecuteNonQuery("INSERT INTO hr_punch_photos (PunchId, Photo, CreatedAt) VALUES (@punch, @photo, @at)",
            new DbParam("punch", punchId), new DbParam("photo", photo), new DbParam("at", takenAt));
        transaction.Complete();
    }

    public byte[] GetHrPunchPhoto(long punchId) =>
        ExecuteScalar("SELECT Photo FROM hr_punch_photos WHERE PunchId = @punch", new DbParam("punch", punchId)) as byte[];

    /// <summary>The punches of the inclusive range of moments that still have a photo.</summary>
    public List<long> GetHrPunchIdsWithPhoto(DateTime momentFrom, DateTime momentTo) =>
        ExecuteList<long>("SELECT p.ID FROM hr_punches p INNER JOIN hr_punch_photos f ON f.PunchId = p.ID WHERE p.Moment >= @from AND p.Moment <= @to ORDER BY p.ID",
            new DbParam("from", momentFrom), new DbParam("to", momentTo));

    #endregion

    /// <summary>The value stored under the key for the user (-1 for every user), or null when there is none.</summary>
    public string GetConfigurationByKey(string key, long userId) =>
        ExecuteScalar<string>("SELECT Value FROM configuration WHERE `Key` = @key AND UserID = @userId", new DbParam("key", key), new DbParam("userId", userId));
}
