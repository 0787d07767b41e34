/*
 * Stores an employee's performance evaluations as rows of hr_evaluations, using SQL run by
 * BusinessDomain.DataAccessProvider. GetForEmployee loads one employee's evaluations newest first.
 * Save updates or inserts depending on Id, and Delete removes a single row by its key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
	// Evaluaciones periódicas del desempeño. Aquí queda su resultado, puntuación y nota.
	public class EmployeeEvaluation
	{
		public long Id { get; set; }
		public long EmployeeId { get; set; }
		public string Period { get; set; }                        // p. ej. "2026" o "2026-1S"
		public DateTime Date { get; set; } = DateTime.Today;
		public long? EvaluatorId { get; set; }
		public int Result { get; set; }                           // EvaluationResult
		public double? Score { get; set; }
		public string? Note { get; set; }

		/// <summary>
		/// Columns are read by position in SELECT order. EvaluatorID is tested for NULL first, so a
		/// missing evaluator becomes null instead of being passed to Convert.ToInt64.
		/// </summary>
		public static List<EmployeeEvaluation> GetForEmployee(long employeeId)
		{
			return EmployeeRecords.Read(@"
                SELECT ID, EmployeeID, Period, Date, EvaluatorID, Result, Score, Note
                FROM hr_evaluations WHERE EmployeeID = @employeeId
                ORDER BY Date DESC, ID DESC", employeeId, reader =>
			{
				return new EmployeeEvaluation
				{
					Id = Convert.ToInt64(reader.GetValue(0)),
					EmployeeId = Convert.ToInt64(reader.GetValue(1)),
					Period = EmployeeRecords.AsString(reader, 2),
					Date = Convert.ToDateTime(reader.GetValue(3)),
					EvaluatorId = reader.IsDBNull(4)
						? (long?)null
						: Convert.ToInt64(reader.GetValue(4)),
					Result = Convert.ToInt32(reader.GetValue(5)),
					Score = EmployeeRecords.AsDouble(reader, 6),
					Note = EmployeeRecords.AsString(reader, 7)
				};
			});
		}

		public void Save(long userId)
		{
			// A positive Id updates that row, and any other value inserts a new one. A null Period
			// is saved as an empty string, while a null EvaluatorId, Score or Note goes in as
			// DBNull and stays NULL in the table.
			if (Id > 0)
			{
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_evaluations SET Period = @period, Date = @date,
                        EvaluatorID = @evaluatorId, Result = @result, Score = @score, Note = @note
                    WHERE ID = @id",
					new DbParam("period", Period ?? string.Empty),
					new DbParam("date", Date),
					new DbParam("evaluatorId", EvaluatorId ?? (object)DBNull.Value),
					new DbParam("result", Result),
					new DbParam("score", Score ?? (object)DBNull.Value),
					new DbParam("note", Note ?? (object)DBNull.Value),
					new DbParam("id", Id));
			}
			else
			{
				// userId and the current local time fill CreatedByUserID and CreatedAt only here;
				// the update branch leaves them and EmployeeID untouched.
				BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_evaluations
                    (EmployeeID, Period, Date, EvaluatorID, Result, Score, Note, CreatedByUserID, CreatedAt)
                VALUES (@employeeId, @period, @date, @evaluatorId, @result, @score, @note, @createdBy, @createdAt)",
					new DbParam("employeeId", EmployeeId),
					new DbParam("period", Period ?? string.Empty),
					new DbParam("date", Date),
					new DbParam("evaluatorId", EvaluatorId ?? (object)DBNull.Value),
					new DbParam("result", Result),
					new DbParam("score", Score ?? (object)DBNull.Value),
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
				"DELETE FROM hr_evaluations WHERE ID = @id",
				new DbParam("id", id));
		}
	}
}
