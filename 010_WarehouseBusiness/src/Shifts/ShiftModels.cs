/*
 * Holds plain data shapes for management shifts: a shift row snapshot, its cashbook movements, its
 * totals, the currencies and denominations of a cash count, and cash entry kinds. None carries
 * logic; each has an explicit parameterless constructor and settable properties, with strings
 * starting empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Business.Shifts
{
    /// <summary>
    /// Snapshot of a management shift row.
    /// </summary>
    public sealed class ShiftInfo
    {
        public long Id { get; set; }
        public long LocationId { get; set; }
        public long UserId { get; set; }
        public DateTime DateTimeOpen { get; set; }
        public DateTime? DateTimeClose { get; set; }
        public bool IsOpen { get; set; }
        public double TotalOpen { get; set; }
        public double TotalFinal { get; set; }
        public double TotalWithdrawal { get; set; }
        public double DiffClose { get; set; }

        public string LocationName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;

        public ShiftInfo() { }
    }

    /// <summary>One cashbook movement of a shift.</summary>
    public sealed class ShiftDetailRow
    {
        public long CashbookId { get; set; }
        public long TypeId { get; set; }
        /// <summary>
        /// ShiftReports counts a row as a sale when either Opertype or TypeId equals 8.
        /// </summary>
        public long Opertype { get; set; }
        /// <summary>
        /// Profit and Expense hold the two sides of a movement; ShiftReports itemizes rows with
        /// Expense above 0 as expenses, and non-sale rows with Profit above 0 as other incomings.
        /// </summary>
        public double Profit { get; set; }
        public double Expense { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; } = string.Empty;
        public string TypeName { get; set; } = string.Empty;

        public ShiftDetailRow() { }
    }

    /// <summary>Shift totals.</summary>
    public sealed class ShiftTotals
    {
        public double Open { get; set; }
        public double Income { get; set; }
        public double Expense { get; set; }
        public double Movements { get; set; }
        public double Expected { get; set; }
        public double Final { get; set; }
        public double Withdrawal { get; set; }
        public double Diff { get; set; }

        public ShiftTotals() { }
    }

    /// <summary>A currency within the cash count, with its denominations.</summary>
    public sealed class CountingCurrency
    {
        public long Id { get; set; }
        public bool IsBase { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Starts at 1 rather than 0, so an instance whose rate is never set still holds a neutral
        /// factor.
        /// </summary>
        public double Rate { get; set; } = 1;
        /// <summary>
        /// Starts as an empty list, so a currency without denominations needs no null check.
        /// </summary>
        public List<double> Denominations { get; set; } = new List<double>();

        public CountingCurrency() { }
    }

    /// <summary>A cash movement kind (type of a cashbook entry).</summary>
    public sealed class ShiftEntryType
    {
        public long Id { get; set; }
        public bool Income { get; set; }
        public string Name { get; set; } = string.Empty;

        public ShiftEntryType() { }
    }
}
