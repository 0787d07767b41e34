/*
 * Provides a shared read helper for per-employee HR tables and uses it for education records in
 * hr_education. EmployeeRecords.Read runs a query bound to one employee ID and maps each row
 * through a delegate supplied by the caller. Small helpers turn database NULL into null strings,
 * dates or doubles. EmployeeEducation reads its rows through Read, updates an existing row when Id
 * is positive and inserts a new one otherwise, and deletes a row by ID.
 */
using System;
using System.Collections.Generic;

using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    // Citirea comună a înregistrărilor din fișa angajatului.
    public static class EmployeeRecords
    {
        /// <summary>
        /// The out modifier makes the delegate covariant, so a RowReader for a derived type can be
        /// used where one for its base type is expected.
        /// </summary>
        public delegate T RowReader<out T>(System.Data.IDataReader reader);

        public static List<T> Read<T>(string sql, long employeeId, RowReader<T> map)
        {
            List<T> result = new List<T>();
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(sql,
                new DbParam("employeeId", employeeId)))
            {
                while (reader.Read()) result.Add(map(reader));
            }
            return result;
        }

        public static string AsString(System.Data.IDataReader reader, int ordinal) =>
            reader.IsDBNull(ordinal) ? null : Convert.ToString(reader.GetValue(ordinal));

        /// <summary>
        /// Database NULL becomes null, and any other value goes through Convert.ToDateTime.
        /// </summary>
        public static DateTime? AsDate(System.Data.IDataReader reader, int ordinal) =>
            reader.IsDBNull(ordinal) ? (DateTime?)null : Convert.ToDateTime(reader.GetValue(ordinal));

        public static double? AsDouble(System.Data.IDataReader reader, int ordinal) =>
            reader.IsDBNull(ordinal) ? (double?)null : Convert.ToDouble(reader.GetValue(ordinal));
    }

    // Studii și diplome — hr_education.
    public class EmployeeEducation
    {
        public long Id { get; set; }
        public long EmployeeId { get; set; }
        public int Level { get; set; }
        public string Title { get; set; }
        public string Specialty { get; set; }          // specializarea
        public string Institution { get; set; }        // instituția emitentă
        public int GraduationYear { get; set; }
        public string TitleNumber { get; set; }
        public DateTime? IssueDate { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Rows are ordered newest graduation year first, then by ID DESC within one year. Level
        /// and GraduationYear are read with Convert.ToInt32 directly, so they must not be NULL in
        /// the table, while the text and date columns may be.
        /// </summary>
        public static List<EmployeeEducation> GetForEmployee(long employeeId) =>
            EmployeeRecords.Read(@"
                SELECT ID, EmployeeID, Level, Title, Specialty, Institution, GraduationYear,
                       TitleNumber, IssueDate, Note
                FROM hr_education WHERE EmployeeID = @employeeId
                ORDER BY GraduationYear DESC, ID DESC",
                employeeId, reader => new EmployeeEducation
                {
                    Id = Convert.ToInt64(reader.GetValue(0)),
                    EmployeeId = Convert.ToInt64(reader.GetValue(1)),
                    Level = Convert.ToInt32(reader.GetValue(2)),
                    Title = EmployeeRecords.AsString(reader, 3),
                    Specialty = EmployeeRecords.AsString(reader, 4),
                    Institution = EmployeeRecords.AsString(reader, 5),
                    GraduationYear = Convert.ToInt32(reader.GetValue(6)),
                    TitleNumber = EmployeeRecords.AsString(reader, 7),
                    IssueDate = EmployeeRecords.AsDate(reader, 8),
                    Note = EmployeeRecords.AsString(reader, 9),
                });

        /// <summary>
        /// An Id above 0 selects an UPDATE of that row, and any other Id inserts a new one. userId
        /// is used only on insert, as CreatedByUserID; the update leaves EmployeeId and the
        /// creation columns unchanged.
        /// </summary>
        public void Save(long userId)
        {
            if (Id > 0)
            {
                BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_education SET Level = @level, Title = @title, Specialty = @specialty,
                        Institution = @institution, GraduationYear = @year, TitleNumber = @titleNumber,
                        IssueDate = @issueDate, Note = @note
                    WHERE ID = @id",
                    new DbParam("level", Level), new DbParam("title", Title ?? string.Empty),
                    new DbParam("specialty", Specialty ?? (object)DBNull.Value),
                    new DbParam("institution", Institution ?? (object)DBNull.Value),
                    new DbParam("year", GraduationYear), new DbParam("titleNumber", TitleNumber ?? (object)DBNull.Value),
                    new DbParam("issueDate", IssueDate ?? (object)DBNull.Value),
                    new DbParam("note", Note ?? (object)DBNull.Value), new DbParam("id", Id));
                return;
            }
            // A null Title is stored as an empty string, while the other optional text fields and
            // IssueDate become database NULL. The new ID is not read back, so Id stays 0 and
            // calling Save again on the same object inserts another row.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_education
                    (EmployeeID, Level, Title, Specialty, Institution, GraduationYear, TitleNumber,
                     IssueDate, Note, CreatedByUserID, CreatedAt)
                VALUES (@employeeId, @level, @title, @specialty, @institution, @year, @titleNumber,
                        @issueDate, @note, @createdBy, @createdAt)",
                new DbParam("employeeId", EmployeeId), new DbParam("level", Level), new DbParam("title", Title ?? string.Empty),
                new DbParam("specialty", Specialty ?? (object)DBNull.Value),
                new DbParam("institution", Institution ?? (object)DBNull.Value),
                new DbParam("year", GraduationYear), new DbParam("titleNumber", TitleNumber ?? (object)DBNull.Value),
                new DbParam("issueDate", IssueDate ?? (object)DBNull.Value),
                new DbParam("note", Note ?? (object)DBNull.Value), new DbParam("createdBy", userId),
                new DbParam("createdAt", DateTime.Now));
        }

        /// <summary>
        /// Removes the row outright, and nothing is written to hr_audit here.
        /// </summary>
        public static void Delete(long id) =>
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "DELETE FROM hr_education WHERE ID = @id", new DbParam("id", id));
    }
}
