/*
 * Stores an employee's disciplinary measures as rows of hr_discipline, reading and writing them
 * with SQL through BusinessDomain.DataAccessProvider rather than attribute mapping. GetForEmployee
 * loads every measure for one employee, newest first. Save either updates the row that matches Id
 * or inserts a new one and reads back its generated key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
	// Sanciones y medidas disciplinarias del trabajador. Una fila por medida, con su
	// estado en el ciclo de vida.
	public class EmployeeDiscipline
	{
		public long Id { get; set; }
		public long EmployeeId { get; set; }
		public int Kind { get; set; }            // DisciplineKind
		public DateTime Date { get; set; } = DateTime.Today;
		/// <summary>
		/// Has no initializer, so a new instance holds null until it is set; Save writes a null
		/// here as an empty string.
		/// </summary>
		public string Cause { get; set; }
		public string? DocumentNumber { get; set; }
		public int Status { get; set; } = 1;     // DisciplineStatus
		public bool AppealFiled { get; set; }
		public string? AppealResult { get; set; }
		public string? Note { get; set; }

		/// <summary>
		/// Rows are mapped by column position, so the indexes in the lambda must follow the order
		/// of the SELECT list. Rows that share a date come out with the higher ID first.
		/// </summary>
		public static List<EmployeeDiscipline> GetForEmployee(long employeeId)
		{
			return EmployeeRecords.Read(@"
                SELECT ID, EmployeeID, Kind, Date, Cause, DocumentNumber, Status, AppealFiled,
                       AppealResult, Note
                FROM hr_discipline WHERE EmployeeID = @employeeId
                ORDER BY Date DESC, ID DESC", employeeId, reader =>
			{
				return new EmployeeDiscipline
				{
					Id = Convert.ToInt64(reader.GetValue(0)),
					EmployeeId = Convert.ToInt64(reader.GetValue(1)),
					Kind = Convert.ToInt32(reader.GetValue(2)),
					Date = Convert.ToDateTime(reader.GetValue(3)),
					Cause = EmployeeRecords.AsString(reader, 4),
					DocumentNumber = EmployeeRecords.AsString(reader, 5),
					Status = Convert.ToInt32(reader.GetValue(6)),
					AppealFiled = Convert.ToInt32(reader.GetValue(7)) != 0,
					AppealResult = EmployeeRecords.AsString(reader, 8),
					Note = EmployeeRecords.AsString(reader, 9)
				};
			});
		}

		public void Save(long userId)
		{
			// An Id above zero selects UPDATE, and zero or a negative value, as on a fresh object,
			// selects INSERT. The update leaves EmployeeID and the creator columns as they are, so
			// userId matters only for new rows.
			if (Id > 0)
			{
				// The optional text fields are sent as DBNull when null, so those columns hold
				// NULL, while Cause always receives a string. AppealFiled is written as 1 or 0,
				// and the reader turns any nonzero value back into true.
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_discipline SET Kind = @kind, Date = @date, Cause = @cause,
                        DocumentNumber = @documentNumber, Status = @status,
                        AppealFiled = @appealFiled, AppealResult = @appealResult, Note = @note
                    WHERE ID = @id",
					new DbParam("kind", Kind),
					new DbParam("date", Date),
					new DbParam("cause", Cause ?? string.Empty),
					new DbParam("documentNumber", DocumentNumber ?? (object)DBNull.Value),
					new DbParam("status", Status),
					new DbParam("appealFiled", AppealFiled ? 1 : 0),
					new DbParam("appealResult", AppealResult ?? (object)DBNull.Value),
					new DbParam("note", Note ?? (object)DBNull.Value),
					new DbParam("id", Id));
			}
			else
			{
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_discipline
                    (EmployeeID, Kind, Date, Cause, DocumentNumber, Status, AppealFiled,
                     AppealResult, Note, CreatedByUserID, CreatedAt)
                VALUES (@employeeId, @kind, @date, @cause, @documentNumber, @status, @appealFiled,
                        @appealResult, @note, @createdBy, @createdAt)",
					new DbParam("employeeId", EmployeeId),
					new DbParam("kind", Kind),
					new DbParam("date", Date),
					new DbParam("cause", Cause ?? string.Empty),
					new DbParam("documentNumber", DocumentNumber ?? (object)DBNull.Value),
					new DbParam("status", Status),
					new DbParam("appealFiled", AppealFiled ? 1 : 0),
					new DbParam("appealResult", AppealResult ?? (object)DBNull.Value),
					new DbParam("note", Note ?? (object)DBNull.Value),
					new DbParam("createdBy", userId),
					new DbParam("createdAt", DateTime.Now));
				// Reading the generated key back sets Id, so a second Save on the same object
				// takes the UPDATE branch instead of inserting again.
				Id = BusinessDomain.DataAccessProvider.GetLastAutoId();
			}
		}
	}
}
