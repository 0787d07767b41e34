/*
 * Stores an employee's training history as rows of hr_training, one per course, using SQL run by
 * BusinessDomain.DataAccessProvider. GetForEmployee loads one employee's courses with the latest
 * start first. Save updates or inserts depending on Id, and Delete removes a single row by its
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
	// Histórico de formación, educación regulada y preparación impartida al trabajador.
	// Una fila por curso.
	public class EmployeeTraining
	{
		public long Id { get; set; }
		public long EmployeeId { get; set; }
		/// <summary>
		/// Has no initializer, so a new instance holds null until it is set; Save writes a null
		/// here as an empty string.
		/// </summary>
		public string CourseName { get; set; }
		public string? Institution { get; set; }
		public int Kind { get; set; }           // TrainingKind
		public DateTime DateFrom { get; set; } = DateTime.Today;
		public DateTime? DateTo { get; set; }
		public int Hours { get; set; }
		public int Result { get; set; }          // TrainingResult
		public string? Note { get; set; }

		/// <summary>
		/// Sorting is by start date, not end date, with ties going to the higher ID first. Columns
		/// are read by position, and DateTo goes through EmployeeRecords.AsDate to match its
		/// nullable type.
		/// </summary>
		public static List<EmployeeTraining> GetForEmployee(long employeeId)
		{
			return EmployeeRecords.Read(@"
                SELECT ID, EmployeeID, CourseName, Institution, Kind, DateFrom, DateTo, Hours,
                       Result, Note
                FROM hr_training WHERE EmployeeID = @employeeId
                ORDER BY DateFrom DESC, ID DESC", employeeId, reader =>
			{
				return new EmployeeTraining
				{
					Id = Convert.ToInt64(reader.GetValue(0)),
					EmployeeId = Convert.ToInt64(reader.GetValue(1)),
					CourseName = EmployeeRecords.AsString(reader, 2),
					Institution = EmployeeRecords.AsString(reader, 3),
					Kind = Convert.ToInt32(reader.GetValue(4)),
					DateFrom = Convert.ToDateTime(reader.GetValue(5)),
					DateTo = EmployeeRecords.AsDate(reader, 6),
					Hours = Convert.ToInt32(reader.GetValue(7)),
					Result = Convert.ToInt32(reader.GetValue(8)),
					Note = EmployeeRecords.AsString(reader, 9)
				};
			});
		}

		public void Save(long userId)
		{
			// A positive Id updates that row, and any other value inserts one. A null Institution,
			// DateTo or Note is sent as DBNull, so an unfinished course keeps a NULL end date.
			// Hours and Result are written as they stand.
			if (Id > 0)
			{
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_training SET CourseName = @courseName, Institution = @institution,
                        Kind = @kind, DateFrom = @dateFrom, DateTo = @dateTo, Hours = @hours,
                        Result = @result, Note = @note
                    WHERE ID = @id",
					new DbParam("courseName", CourseName ?? string.Empty),
					new DbParam("institution", Institution ?? (object)DBNull.Value),
					new DbParam("kind", Kind),
					new DbParam("dateFrom", DateFrom),
					new DbParam("dateTo", DateTo ?? (object)DBNull.Value),
					new DbParam("hours", Hours),
					new DbParam("result", Result),
					new DbParam("note", Note ?? (object)DBNull.Value),
					new DbParam("id", Id));
			}
			else
			{
				// userId and the current local time are written to the creator columns only on
				// insert; the update branch never changes them or EmployeeID.
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_training
                    (EmployeeID, CourseName, Institution, Kind, DateFrom, DateTo, Hours, Result,
                     Note, CreatedByUserID, CreatedAt)
                VALUES (@employeeId, @courseName, @institution, @kind, @dateFrom, @dateTo, @hours,
                        @result, @note, @createdBy, @createdAt)",
					new DbParam("employeeId", EmployeeId),
					new DbParam("courseName", CourseName ?? string.Empty),
					new DbParam("institution", Institution ?? (object)DBNull.Value),
					new DbParam("kind", Kind),
					new DbParam("dateFrom", DateFrom),
					new DbParam("dateTo", DateTo ?? (object)DBNull.Value),
					new DbParam("hours", Hours),
					new DbParam("result", Result),
					new DbParam("note", Note ?? (object)DBNull.Value),
					new DbParam("createdBy", userId),
					new DbParam("createdAt", DateTime.Now));
			}
		}

		/// <summary>
		/// Deletes by primary key with no prior check, and an id that matches no row deletes
		/// nothing.
		/// </summary>
		public static void Delete(long id)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery(
				"DELETE FROM hr_training WHERE ID = @id",
				new DbParam("id", id));
		}
	}
}
