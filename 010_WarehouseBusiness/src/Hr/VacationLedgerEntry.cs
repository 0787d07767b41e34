/*
 * Reads and writes vacation balance movements directly in the hr_vacation_ledger table, using SQL
 * text and DbParam values rather than DbColumn mapping. Every query shares SelectList and turns
 * rows into entries through Read, which takes columns by position, so the column order in
 * SelectList and the indexes in Read change together. ForEmployee, Until and Last return entries
 * in date order, with ID breaking ties. ExistsForRun and DeleteForRun work by run, and Insert adds
 * one row.
 */
namespace Warehouse.Business.Hr
{
    using System;
    using System.Collections.Generic;
    using Warehouse.Data;

    /// <summary>
    /// One movement on an employee's vacation balance, such as the accrual earned as payroll is run.
    /// Entries are only inserted, never updated in place, so the balance trail is kept whole.
    /// </summary>
    public class VacationLedgerEntry
    {
        /// <summary>
        /// Column positions here are the indexes Read uses, from ID at 0 to CreatedAt at 12.
        /// </summary>
        private const string SelectList = @"
            SELECT ID, EmployeeID, Date, Kind, RunID, Reference, Days, Amount, BalanceDays,
                   BalanceAmount, Note, UserID, CreatedAt
            FROM hr_vacation_ledger";

        public long Id { get; set; }

        public long EmployeeId { get; set; }

        public DateTime Date { get; set; } = DateTime.Today;

        public VacationLedgerKind Kind { get; set; } = VacationLedgerKind.Accrual;

        public long? RunId { get; set; }

        public string Reference { get; set; } = string.Empty;

        public double Days { get; set; }

        public double Amount { get; set; }

        /// <summary>The balance after this movement.</summary>
        public double BalanceDays { get; set; }

        public double BalanceAmount { get; set; }

        public string? Note { get; set; }

        public long UserId { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// NULL in RunID, Reference, Note or CreatedAt becomes null, an empty string, null or
        /// DateTime.MinValue; a NULL in any other column makes Convert throw InvalidCastException.
        /// An integer with no matching VacationLedgerKind member is cast without error.
        /// </summary>
        private static VacationLedgerEntry Read(System.Data.IDataReader reader)
        {
            return new VacationLedgerEntry
            {
                Id = Convert.ToInt64(reader.GetValue(0)),
                EmployeeId = Convert.ToInt64(reader.GetValue(1)),
                Date = Convert.ToDateTime(reader.GetValue(2)),
                Kind = (VacationLedgerKind)Convert.ToInt32(reader.GetValue(3)),
                RunId = reader.IsDBNull(4) ? null : Convert.ToInt64(reader.GetValue(4)),
                Reference = reader.IsDBNull(5) ? string.Empty : Convert.ToString(reader.GetValue(5)),
                Days = Convert.ToDouble(reader.GetValue(6)),
                Amount = Convert.ToDouble(reader.GetValue(7)),
                BalanceDays = Convert.ToDouble(reader.GetValue(8)),
                BalanceAmount = Convert.ToDouble(reader.GetValue(9)),
                Note = reader.IsDBNull(10) ? null : Convert.ToString(reader.GetValue(10)),
                UserId = Convert.ToInt64(reader.GetValue(11)),
                CreatedAt = reader.IsDBNull(12) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(12))
            };
        }

        /// <summary>The whole balance trail of an employee, in booking order.</summary>
        public static List<VacationLedgerEntry> ForEmployee(long employeeId)
        {
            List<VacationLedgerEntry> entries = new List<VacationLedgerEntry>();

            // ID after Date orders the entries booked on the same day.
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(
                SelectList + " WHERE EmployeeID = @employeeId ORDER BY Date, ID",
                new DbParam("employeeId", employeeId)))
            {
                while (reader.Read())
                    entries.Add(Read(reader));
            }

            return entries;
        }

        /// <summary>Every entry up to and including a date, for every employee.</summary>
        public static List<VacationLedgerEntry> Until(DateTime date)
        {
            List<VacationLedgerEntry> entries = new List<VacationLedgerEntry>();

            // The bound is inclusive, and rows come grouped by employee, each group in date order.
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(
                SelectList + " WHERE Date <= @date ORDER BY EmployeeID, Date, ID",
                new DbParam("date", date)))
            {
                while (reader.Read())
                    entries.Add(Read(reader));
            }

            return entries;
        }

        /// <summary>The employee's last entry, which holds the current balance.</summary>
        public static VacationLedgerEntry? Last(long employeeId)
        {
            // Sorted newest first, so the first row is the last entry; null when the employee has
            // no entries.
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(
                SelectList + " WHERE EmployeeID = @employeeId ORDER BY Date DESC, ID DESC",
                new DbParam("employeeId", employeeId)))
            {
                return reader.Read() ? Read(reader) : null;
            }
        }

        /// <summary>Whether an entry is already booked for this employee in this run.</summary>
        public static bool ExistsForRun(long employeeId, long runId)
        {
            // Insert performs no such check itself, so a second insert for the same employee and
            // run adds another row.
            return BusinessDomain.DataAccessProvider.ExecuteScalar<long>(
                "SELECT COUNT(*) FROM hr_vacation_ledger WHERE EmployeeID = @employeeId AND RunID = @runId",
                new DbParam("employeeId", employeeId), new DbParam("runId", runId)) > 0;
        }

        /// <summary>
        /// Stores BalanceDays and BalanceAmount exactly as set and derives nothing. With Last at 10
        /// days, an accrual of 1.5 days is written with 11.5 only if BalanceDays was set to 11.5.
        /// ID is left to the table and not read back, so this object's Id keeps its old value.
        /// </summary>
        public void Insert()
        {
            // CreatedAt is taken from DateTime.Now at insert time, not from the CreatedAt
            // property. A null RunId or Note is sent as DBNull, and a null Reference as an empty
            // string.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                @"
                INSERT INTO hr_vacation_ledger
                    (EmployeeID, Date, Kind, RunID, Reference, Days, Amount, BalanceDays, BalanceAmount, Note, UserID, CreatedAt)
                VALUES (@employeeId, @date, @kind, @runId, @reference, @days, @amount, @balanceDays, @balanceAmount, @note, @userId, @createdAt)",
                new DbParam("employeeId", this.EmployeeId),
                new DbParam("date", this.Date),
                new DbParam("kind", (int)this.Kind),
                new DbParam("runId", this.RunId.HasValue ? (object)this.RunId.Value : DBNull.Value),
                new DbParam("reference", this.Reference ?? string.Empty),
                new DbParam("days", this.Days),
                new DbParam("amount", this.Amount),
                new DbParam("balanceDays", this.BalanceDays),
                new DbParam("balanceAmount", this.BalanceAmount),
                new DbParam("note", (object?)this.Note ?? DBNull.Value),
                new DbParam("userId", this.UserId),
                new DbParam("createdAt", DateTime.Now));
        }

        /// <summary>Removes every ledger row booked in a run.</summary>
        public static void DeleteForRun(long runId)
        {
            // Matches rows across every employee; rows whose RunID is NULL never pass the equality
            // test and stay.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "DELETE FROM hr_vacation_ledger WHERE RunID = @runId",
                new DbParam("runId", runId));
        }
    }
}
