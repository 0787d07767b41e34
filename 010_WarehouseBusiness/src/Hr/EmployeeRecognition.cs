/*
 * Stores the recognitions conferred on an employee as rows of hr_recognitions, using SQL run by
 * BusinessDomain.DataAccessProvider. GetForEmployee loads one employee's events newest first. Save
 * updates or inserts depending on Id, and Delete removes a single row by its key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
	// Estímulos y reconocimientos del trabajador: menciones, premios laborales,
	// condecoraciones, promociones y cartas de recomendación. Una fila por evento conferido.
	public class EmployeeRecognition
	{
		public long Id { get; set; }
		public long EmployeeId { get; set; }
		public int Kind { get; set; }           // RecognitionKind
		public string? Description { get; set; }
		public DateTime Date { get; set; } = DateTime.Today;
		public string? GrantedBy { get; set; }
		public string? DocumentNumber { get; set; }
		public string? Note { get; set; }

		/// <summary>
		/// Rows are mapped by column position, so the lambda's indexes must track the SELECT list.
		/// Rows that share a date are ordered with the higher ID first.
		/// </summary>
		public static List<EmployeeRecognition> GetForEmployee(long employeeId)
		{
			return EmployeeRecords.Read(@"
                SELECT ID, EmployeeID, Kind, Description, Date, GrantedBy, DocumentNumber, Note
                FROM hr_recognitions WHERE EmployeeID = @employeeId
                ORDER BY Date DESC, ID DESC", employeeId, reader =>
			{
				return new EmployeeRecognition
				{
					Id = Convert.ToInt64(reader.GetValue(0)),
					EmployeeId = Convert.ToInt64(reader.GetValue(1)),
					Kind = Convert.ToInt32(reader.GetValue(2)),
					Description = EmployeeRecords.AsString(reader, 3),
					Date = Convert.ToDateTime(reader.GetValue(4)),
					GrantedBy = EmployeeRecords.AsString(reader, 5),
					DocumentNumber = EmployeeRecords.AsString(reader, 6),
					Note = EmployeeRecords.AsString(reader, 7)
				};
			});
		}

		/// <summary>
		/// A positive Id updates that row, and zero or a negative value inserts one. A null
		/// Description is saved as an empty string, so it reads back as text rather than null,
		/// while a null GrantedBy, DocumentNumber or Note is sent as DBNull.
		/// </summary>
		public void Save(long userId)
		{
			if (Id > 0)
			{
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_recognitions SET Kind = @kind, Description = @description,
                        Date = @date, GrantedBy = @grantedBy, DocumentNumber = @documentNumber, Note = @note
                    WHERE ID = @id",
					new DbParam("kind", Kind),
					new DbParam("description", Description ?? string.Empty),
					new DbParam("date", Date),
					new DbParam("grantedBy", GrantedBy ?? (object)DBNull.Value),
					new DbParam("documentNumber", DocumentNumber ?? (object)DBNull.Value),
					new DbParam("note", Note ?? (object)DBNull.Value),
					new DbParam("id", Id));
			}
			else
			{
				// userId and the current local time are written to the creator columns only on
				// insert; the update branch never changes them or EmployeeID.
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_recognitions
                    (EmployeeID, Kind, Description, Date, GrantedBy, DocumentNumber, Note,
                     CreatedByUserID, CreatedAt)
                VALUES (@employeeId, @kind, @description, @date, @grantedBy, @documentNumber, @note,
                        @createdBy, @createdAt)",
					new DbParam("employeeId", EmployeeId),
					new DbParam("kind", Kind),
					new DbParam("description", Description ?? string.Empty),
					new DbParam("date", Date),
					new DbParam("grantedBy", GrantedBy ?? (object)DBNull.Value),
					new DbParam("documentNumber", DocumentNumber ?? (object)DBNull.Value),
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
				"DELETE FROM hr_recognitions WHERE ID = @id",
				new DbParam("id", id));
		}
	}
}
