using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Hr
{
    /// <summary>The data a payroll sheet is built from: a run with its payslips and lines, plus the
    /// employees, contracts, components, attendance, leave and Position/Department lookups.</summary>
    public class PayrollSheetInput
    {
        public PayrollRun Run { get; set; }
        /// <summary>
        /// Every list and lookup starts empty rather than null, so a partly filled input can be
        /// read without null checks.
        /// </summary>
        public List<Payslip> Payslips { get; set; } = new List<Payslip>();
        public List<PayslipLine> Lines { get; set; } = new List<PayslipLine>();
        public List<Employee> Employees { get; set; } = new List<Employee>();
        public List<Contract> Contracts { get; set; } = new List<Contract>();
        public List<ContractComponent> ContractComponents { get; set; } = new List<ContractComponent>();
        public List<SalaryComponent> Components { get; set; } = new List<SalaryComponent>();
        public List<Attendance> Attendance { get; set; } = new List<Attendance>();
        public List<Leave> Leaves { get; set; } = new List<Leave>();
        public List<LeaveType> LeaveTypes { get; set; } = new List<LeaveType>();
        /// <summary>
        /// Position and department lookups map an id to its display name.
        /// </summary>
        public Dictionary<long, string> Positions { get; set; } = new Dictionary<long, string>();
        public Dictionary<long, string> Departments { get; set; } = new Dictionary<long, string>();
    }

    /// <summary>The model a grid renders: a column list, a value grid, and a totals row.</summary>
    public class PayrollSheetModel
    {
        public List<PayrollSheetColumn> Columns { get; set; } = new List<PayrollSheetColumn>();
        /// <summary>
        /// Each row is one list of cell values for the grid, and Totals is a single extra row.
        /// </summary>
        public List<List<object>> Rows { get; set; } = new List<List<object>>();
        public List<object> Totals { get; set; } = new List<object>();
    }

    public class PayrollSheetColumn
    {
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Numeric marks a column as holding numbers; Summable marks one whose values go into the
        /// totals row.
        /// </summary>
        public bool Numeric { get; set; }
        public bool Summable { get; set; }
    }
}
