/*
 * Stores and loads salary-advance repayment plans in the hr_deduction_plans table and works out
 * their instalments. MonthlyFor and FinalInstalment are pure helpers. The monthly amount is the
 * cent-rounded total split evenly, and the last instalment takes up the rounding remainder. Read
 * maps one row from SelectList by column position, and both ForEmployee and GetById use it. Save
 * inserts when Id is zero or less and updates otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    /// <summary>
    /// Piano di rimborso di salario anticipato.
    ///
    /// Mensilità automatica = TotalAmount / Instalments (arrotondato al centesimo);
    /// importo finale = TotalAmount − MonthlyAmount × (Instalments − 1), cosicché
    /// le rate sommino esattamente il totale.
    /// </summary>
    public class DeductionPlan
    {
        public long Id { get; set; }
        public long EmployeeId { get; set; }
        /// <summary>Componente paga collegato; null = nessuno.</summary>
        public long? ComponentId { get; set; }
        public string Concept { get; set; } = string.Empty;
        public double TotalAmount { get; set; }
        public int Instalments { get; set; } = 1;
        public double MonthlyAmount { get; set; }
        /// <summary>Rata finale.</summary>
        public double? FinalAmount { get; set; }
        public DateTime StartDate { get; set; } = DateTime.Today;
        public string? Note { get; set; }
        public bool IsActive { get; set; } = true;
        public long UserId { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>Rata finale calcolata: totale − mensilità × (rate − 1), al centesimo.</summary>
        public static double FinalInstalment(double total, int instalments, double monthly)
        {
            // A single instalment, or a zero or negative count, makes the whole cent-rounded total
            // the only payment.
            if (instalments <= 1) return Math.Round(total, 2);
            // The earlier instalments are summed and rounded before subtracting, so the result
            // stays a whole number of cents. For example, total 100 over 3 instalments with
            // monthly 33.33 gives 66.66 here and 33.34 as the final instalment, and 33.33 + 33.33
            // + 33.34 = 100.
            var firstInstalments = Math.Round(monthly * (instalments - 1), 2);
            return Math.Round(Math.Round(total, 2) - firstInstalments, 2);
        }

        /// <summary>
        /// Splits the cent-rounded total evenly and rounds to cents, so 100 over 3 gives 33.33. A
        /// count of 1 or less returns the total, which also avoids dividing by zero.
        /// </summary>
        public static double MonthlyFor(double total, int instalments)
            => instalments <= 1 ? Math.Round(total, 2) : Math.Round(Math.Round(total, 2) / instalments, 2);

        /// <summary>
        /// Read picks these columns by position, so adding or moving a column means changing both
        /// places.
        /// </summary>
        private const string SelectList = @"
            SELECT ID, EmployeeID, ComponentID, Concept, TotalAmount, Instalments, MonthlyAmount,
                   FinalAmount, StartDate, Note, IsActive, UserID, CreatedAt
            FROM hr_deduction_plans";

        /// <summary>
        /// Nullable columns become null or empty text, and a null CreatedAt becomes
        /// DateTime.MinValue. IsActive is stored as an integer where any non-zero value means
        /// active.
        /// </summary>
        private static DeductionPlan Read(IDataReader reader) => new DeductionPlan
        {
            Id = Convert.ToInt64(reader.GetValue(0)),
            EmployeeId = Convert.ToInt64(reader.GetValue(1)),
            ComponentId = reader.IsDBNull(2) ? (long?)null : Convert.ToInt64(reader.GetValue(2)),
            Concept = reader.IsDBNull(3) ? string.Empty : Convert.ToString(reader.GetValue(3))!,
            TotalAmount = Convert.ToDouble(reader.GetValue(4)),
            Instalments = Convert.ToInt32(reader.GetValue(5)),
            MonthlyAmount = Convert.ToDouble(reader.GetValue(6)),
            FinalAmount = reader.IsDBNull(7) ? (double?)null : Convert.ToDouble(reader.GetValue(7)),
            StartDate = Convert.ToDateTime(reader.GetValue(8)),
            Note = reader.IsDBNull(9) ? null : Convert.ToString(reader.GetValue(9)),
            IsActive = Convert.ToInt32(reader.GetValue(10)) != 0,
            UserId = Convert.ToInt64(reader.GetValue(11)),
            CreatedAt = reader.IsDBNull(12) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(12))
        };

        public static List<DeductionPlan> ForEmployee(long employeeId)
        {
            var result = new List<DeductionPlan>();
            // Returns the newest start date first; plans starting on the same day come out with
            // the highest ID first.
            using var reader = BusinessDomain.DataAccessProvider.ExecuteReader(SelectList +
                " WHERE EmployeeID = @employeeId ORDER BY StartDate DESC, ID DESC",
                new DbParam("employeeId", employeeId));
            while (reader.Read()) result.Add(Read(reader));
            return result;
        }

        public static DeductionPlan? GetById(long id)
        {
            using var reader = BusinessDomain.DataAccessProvider.ExecuteReader(SelectList + " WHERE ID = @id",
                new DbParam("id", id));
            // Null when no row has this ID.
            return reader.Read() ? Read(reader) : null;
        }

        public void Save()
        {
            // One parameter set serves both statements. Amounts are rounded to cents, an
            // instalment count below 1 is stored as 1, and a null ComponentId, FinalAmount or Note
            // is written as DBNull.
            var parameters = new[]
            {
                new DbParam("employeeId", EmployeeId),
                new DbParam("componentId", ComponentId.HasValue ? (object)ComponentId.Value : DBNull.Value),
                new DbParam("concept", Concept ?? string.Empty),
                new DbParam("total", Math.Round(TotalAmount, 2)),
                new DbParam("instalments", Math.Max(1, Instalments)),
                new DbParam("monthly", Math.Round(MonthlyAmount, 2)),
                new DbParam("final", FinalAmount.HasValue ? (object)Math.Round(FinalAmount.Value, 2) : DBNull.Value),
                new DbParam("startDate", StartDate),
                new DbParam("note", (object?)Note ?? DBNull.Value),
                new DbParam("active", IsActive ? 1 : 0),
                new DbParam("userId", UserId),
                new DbParam("createdAt", DateTime.Now),
                new DbParam("id", Id)
            };

            // An Id above zero means the row already exists. The update does not set UserID or
            // CreatedAt, so they keep the values written at insert.
            if (Id > 0)
            {
                BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                    UPDATE hr_deduction_plans SET EmployeeID = @employeeId, ComponentID = @componentId,
                        Concept = @concept, TotalAmount = @total, Instalments = @instalments,
                        MonthlyAmount = @monthly, FinalAmount = @final, StartDate = @startDate,
                        Note = @note, IsActive = @active
                    WHERE ID = @id", parameters);
            }
            else
            {
                // CreatedAt is stored from the clock at insert time, not from the property.
                BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_deduction_plans
                    (EmployeeID, ComponentID, Concept, TotalAmount, Instalments, MonthlyAmount,
                     FinalAmount, StartDate, Note, IsActive, UserID, CreatedAt)
                VALUES (@employeeId, @componentId, @concept, @total, @instalments, @monthly,
                        @final, @startDate, @note, @active, @userId, @createdAt)",
                parameters);
            }
        }

        /// <summary>
        /// Removes the row with this ID; an ID with no matching row changes nothing.
        /// </summary>
        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "DELETE FROM hr_deduction_plans WHERE ID = @id", new DbParam("id", id));
        }
    }
}
