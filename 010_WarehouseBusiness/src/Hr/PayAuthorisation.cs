/*
 * Keeps salary payment authorisations in hr_pay_authorisations, each tied to a payroll run and an
 * employee and holding the name and identity card of the person who collects. Number is a yearly
 * sequence: the caller gets it from NextNumber for the year of the date and sets it before Save,
 * which stores whatever Number holds. Read maps SelectList columns by position for ForRun and
 * GetById. Save inserts when Id is zero or less and then reads back the generated ID, so a later
 * Save updates the same row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    /// <summary>
    /// Authorisazione di pagamento stipendio — un documento di autorizzazione
    /// staccato dalla busta paga, con numero progressivo per anno e generalità
    /// di chi ritira (nome e carta d'identità).
    /// </summary>
    public class PayAuthorisation
    {
        public long Id { get; set; }
        public long RunId { get; set; }
        public long EmployeeId { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; } = DateTime.Today;
        public string BearerName { get; set; } = string.Empty;
        public string BearerIdCard { get; set; } = string.Empty;

        /// <summary>Importo da autorizzare; null = nessun importo indicato.</summary>
        public double? Amount { get; set; }
        public string? Note { get; set; }
        public long UserId { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Read picks these columns by position, so the order here and in Read must agree.
        /// </summary>
        private const string SelectList = @"
            SELECT ID, RunID, EmployeeID, Number, Date, BearerName, BearerIdCard, Amount, Note, UserID, CreatedAt
            FROM hr_pay_authorisations";

        /// <summary>
        /// Null bearer fields become empty strings, a null Amount stays null, and a null CreatedAt
        /// becomes DateTime.MinValue.
        /// </summary>
        private static PayAuthorisation Read(IDataReader reader) => new PayAuthorisation
        {
            Id = Convert.ToInt64(reader.GetValue(0)),
            RunId = Convert.ToInt64(reader.GetValue(1)),
            EmployeeId = Convert.ToInt64(reader.GetValue(2)),
            Number = Convert.ToInt32(reader.GetValue(3)),
            Date = Convert.ToDateTime(reader.GetValue(4)),
            BearerName = reader.IsDBNull(5) ? string.Empty : Convert.ToString(reader.GetValue(5))!,
            BearerIdCard = reader.IsDBNull(6) ? string.Empty : Convert.ToString(reader.GetValue(6))!,
            Amount = reader.IsDBNull(7) ? (double?)null : Convert.ToDouble(reader.GetValue(7)),
            Note = reader.IsDBNull(8) ? null : Convert.ToString(reader.GetValue(8)),
            UserId = Convert.ToInt64(reader.GetValue(9)),
            CreatedAt = reader.IsDBNull(10) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(10))
        };

        public static List<PayAuthorisation> ForRun(long runId)
        {
            var result = new List<PayAuthorisation>();
            // Sorted by authorisation number, with ID breaking ties between equal numbers.
            using var reader = BusinessDomain.DataAccessProvider.ExecuteReader(SelectList +
                " WHERE RunID = @runId ORDER BY Number, ID",
                new DbParam("runId", runId));
            while (reader.Read()) result.Add(Read(reader));
            return result;
        }

        /// <summary>
        /// Null when no row matches.
        /// </summary>
        public static PayAuthorisation? GetById(long id)
        {
            using var reader = BusinessDomain.DataAccessProvider.ExecuteReader(SelectList + " WHERE ID = @id",
                new DbParam("id", id));
            return reader.Read() ? Read(reader) : null;
        }

        /// <summary>Il prossimo numero progressivo per l'anno dato.</summary>
        public static int NextNumber(int year)
        {
            // Takes the highest number among authorisations dated from 1 January to 31 December
            // 23:59:59 of the year, across every run.
            var value = BusinessDomain.DataAccessProvider.ExecuteScalar(
                "SELECT MAX(Number) FROM hr_pay_authorisations WHERE Date >= @from AND Date <= @to",
                new DbParam("from", new DateTime(year, 1, 1)),
                new DbParam("to", new DateTime(year, 12, 31, 23, 59, 59)));
            // MAX over no rows yields NULL, so an empty year starts at 1; a year whose highest
            // number is 7 gives 8.
            return (value != null && value != DBNull.Value ? Convert.ToInt32(value) : 0) + 1;
        }

        public void Save()
        {
            // Both statements share this set. Amount is rounded to cents or written as DBNull when
            // absent, and null bearer fields are stored as empty text.
            var parameters = new[]
            {
                new DbParam("runId", RunId),
                new DbParam("employeeId", EmployeeId),
                new DbParam("number", Number),
                new DbParam("date", Date),
                new DbParam("bearerName", BearerName ?? string.Empty),
                new DbParam("bearerIdCard", BearerIdCard ?? string.Empty),
                new DbParam("amount", Amount.HasValue ? (object)Math.Round(Amount.Value, 2) : DBNull.Value),
                new DbParam("note", (object?)Note ?? DBNull.Value),
                new DbParam("userId", UserId),
                new DbParam("createdAt", DateTime.Now),
                new DbParam("id", Id)
            };

            // The update does not set UserID or CreatedAt, so they keep their insert values.
            if (Id > 0)
            {
                BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_pay_authorisations SET RunID = @runId, EmployeeID = @employeeId, Number = @number,
                        Date = @date, BearerName = @bearerName, BearerIdCard = @bearerIdCard, Amount = @amount, Note = @note
                    WHERE ID = @id", parameters);
            }
            else
            {
                BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_pay_authorisations
                    (RunID, EmployeeID, Number, Date, BearerName, BearerIdCard, Amount, Note, UserID, CreatedAt)
                VALUES (@runId, @employeeId, @number, @date, @bearerName, @bearerIdCard, @amount, @note, @userId, @createdAt)",
                parameters);
                // Keeping the new ID on the object makes a later Save update this row instead of
                // inserting another one.
                Id = BusinessDomain.DataAccessProvider.GetLastAutoId();
            }
        }

        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "DELETE FROM hr_pay_authorisations WHERE ID = @id", new DbParam("id", id));
        }
    }
}
