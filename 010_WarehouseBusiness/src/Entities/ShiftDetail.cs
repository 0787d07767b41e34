/*
 * Holds one row of shift detail data: each property is bound through DbColumn to the column named
 * in its attribute, carrying a cashbook id, a type, profit, expense and amount figures, and a
 * date.
 */
using System;
using Warehouse.Data;

namespace Warehouse.Business.Entities;

public class ShiftDetail
{
    [DbColumn("Description")]
    public string? Description { get; set; }

    [DbColumn("TypeId")]
    public long TypeId { get; set; }

    [DbColumn("Opertype")]
    public long Opertype { get; set; }

    [DbColumn("TypeName")]
    public string? TypeName { get; set; }

    [DbColumn("Profit")]
    public double Profit { get; set; }

    [DbColumn("Expense")]
    public double Expense { get; set; }

    [DbColumn("Amount")]
    public double Amount { get; set; }

    [DbColumn("CashbookID")]
    public long CashbookID { get; set; }

    [DbColumn("Date")]
    public DateTime Date { get; set; }
}
