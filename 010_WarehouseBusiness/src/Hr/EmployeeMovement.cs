/*
 * Keeps an employee's movement history in hr_movements. Each row holds a kind, an effective date,
 * the position and department before and after, the act behind it (number and date), a reason, the
 * creator, and optionally a structure change stored as before and after JSON text. GetForEmployee
 * reads all rows for one employee, newest date first, and maps nullable columns through AsString.
 * Insert writes the current object as a new row and turns null values into database NULL.
 */
using System;
using System.Collections.Generic;

using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    // Mișcare de personal — istoricul funcției/postului/departamentului și al actelor care l-au produs,
    // separat de jurnalul general de audit (EmployeeAudit).
    public class EmployeeMovement
    {
        public long Id { get; set; }
        public long EmployeeId { get; set; }
        /// <summary>
        /// Stored as its integer value and cast back to MovementKind on read.
        /// </summary>
        public MovementKind Kind { get; set; }
        /// <summary>
        /// Defaults to today's date at midnight, taken when the object is created, so a movement
        /// without an explicit date carries the day it was built.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Today;
        public string FromPosition { get; set; }
        public string ToPosition { get; set; }
        public string FromDepartment { get; set; }
        public string ToDepartment { get; set; }
        public string Reason { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string Note { get; set; }
        public long CreatedByUserId { get; set; }
        /// <summary>
        /// When left at default(DateTime), Insert stores the current time instead, but this
        /// property is not updated.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        // Redefinirea structurii: data ei (opțională) și structura dinainte și de după, ca JSON.
        public DateTime? StructureChangedOn { get; set; }
        /// <summary>
        /// Both JSON fields are kept as plain text. Nothing here parses or validates them; they are
        /// written and read back exactly as given.
        /// </summary>
        public string FromStructureJson { get; set; }
        public string ToStructureJson { get; set; }

        public static List<EmployeeMovement> GetForEmployee(long employeeId)
        {
            List<EmployeeMovement> movements = new List<EmployeeMovement>();
            // Ordered by Date DESC, then ID DESC, so movements on the same date list the higher ID
            // first. Kind, Date, CreatedByUserID and CreatedAt are converted directly, so these
            // columns must not hold NULL.
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(@"
                SELECT ID, EmployeeID, Kind, Date, FromPosition, ToPosition, FromDepartment,
                       ToDepartment, Reason, DocumentNumber, DocumentDate, Note,
                       CreatedByUserID, CreatedAt, StructureChangedOn, FromStructureJson, ToStructureJson
                FROM hr_movements WHERE EmployeeID = @employeeId
                ORDER BY Date DESC, ID DESC",
                new DbParam("employeeId", employeeId)))
            {
                while (reader.Read())
                {
                    movements.Add(new EmployeeMovement
                    {
                        Id = Convert.ToInt64(reader.GetValue(0)),
                        EmployeeId = Convert.ToInt64(reader.GetValue(1)),
                        Kind = (MovementKind)Convert.ToInt32(reader.GetValue(2)),
                        Date = Convert.ToDateTime(reader.GetValue(3)),
                        FromPosition = AsString(reader, 4),
                        ToPosition = AsString(reader, 5),
                        FromDepartment = AsString(reader, 6),
                        ToDepartment = AsString(reader, 7),
                        Reason = AsString(reader, 8),
                        DocumentNumber = AsString(reader, 9),
                        DocumentDate = reader.IsDBNull(10) ? (DateTime?)null : Convert.ToDateTime(reader.GetValue(10)),
                        Note = AsString(reader, 11),
                        CreatedByUserId = Convert.ToInt64(reader.GetValue(12)),
                        CreatedAt = Convert.ToDateTime(reader.GetValue(13)),
                        StructureChangedOn = reader.IsDBNull(14) ? (DateTime?)null : Convert.ToDateTime(reader.GetValue(14)),
                        FromStructureJson = AsString(reader, 15),
                        ToStructureJson = AsString(reader, 16),
                    });
                }
            }
            return movements;
        }

        /// <summary>
        /// Writes this object as a new row. Id is not read back, so it stays as it was and a second
        /// call inserts another row.
        /// </summary>
        public void Insert()
        {
            // Nullable dates use HasValue checks instead of ??, with the same result: a missing
            // value becomes database NULL.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_movements
                    (EmployeeID, Kind, Date, FromPosition, ToPosition, FromDepartment, ToDepartment,
                     Reason, DocumentNumber, DocumentDate, Note, CreatedByUserID, CreatedAt,
                     StructureChangedOn, FromStructureJson, ToStructureJson)
                VALUES (@employeeId, @kind, @date, @fromPosition, @toPosition, @fromDepartment,
                        @toDepartment, @reason, @documentNumber, @documentDate, @note, @createdBy, @createdAt,
                        @structureChangedOn, @fromStructure, @toStructure)",
                new DbParam("employeeId", EmployeeId),
                new DbParam("kind", (int)Kind),
                new DbParam("date", Date),
                new DbParam("fromPosition", FromPosition ?? (object)DBNull.Value),
                new DbParam("toPosition", ToPosition ?? (object)DBNull.Value),
                new DbParam("fromDepartment", FromDepartment ?? (object)DBNull.Value),
                new DbParam("toDepartment", ToDepartment ?? (object)DBNull.Value),
                new DbParam("reason", Reason ?? (object)DBNull.Value),
                new DbParam("documentNumber", DocumentNumber ?? (object)DBNull.Value),
                new DbParam("documentDate", DocumentDate.HasValue ? (object)DocumentDate.Value : DBNull.Value),
                new DbParam("note", Note ?? (object)DBNull.Value),
                new DbParam("createdBy", CreatedByUserId),
                new DbParam("createdAt", CreatedAt == default ? DateTime.Now : CreatedAt),
                new DbParam("structureChangedOn", StructureChangedOn.HasValue ? (object)StructureChangedOn.Value : DBNull.Value),
                new DbParam("fromStructure", FromStructureJson ?? (object)DBNull.Value),
                new DbParam("toStructure", ToStructureJson ?? (object)DBNull.Value));
        }

        /// <summary>
        /// Returns null for database NULL and the column's text otherwise, so an empty string in
        /// the table stays "" rather than becoming null.
        /// </summary>
        private static string AsString(System.Data.IDataReader reader, int ordinal) =>
            reader.IsDBNull(ordinal) ? null : Convert.ToString(reader.GetValue(ordinal));
    }
}
