/*
 * Records and reads a change log for employee files in the hr_audit table, one row per change with
 * the acting user, operation, section, optional field and old and new text. Write inserts one row
 * stamped with the local time. WriteFieldChanges compares two field-to-text maps and calls Write
 * once per changed field, while Diff runs the same comparison and only returns the changes.
 * GetForEmployee reads the log back newest first, up to a row cap.
 */
using System;
using System.Collections.Generic;

using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    // Jurnal de audit al modificărilor aduse fișei de personal — cine, ce, când. Operațiunea, secțiunea, câmpul,
    // valoarea veche și cea nouă se păstrează ca text.
    public class EmployeeAudit
    {
        public long Id { get; set; }
        public long EmployeeId { get; set; }
        public long UserId { get; set; }
        public string Operation { get; set; }
        public string Section { get; set; }        // ce secțiune a fișei
        public string Field { get; set; }           // câmpul modificat (opțional)
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public DateTime At { get; set; }

        /// <summary>
        /// Rows come back newest first, and ID DESC orders entries that share one At value. The
        /// query has no limit, so the cap is applied while reading, and a take of 0 or less yields
        /// an empty list.
        /// </summary>
        public static List<EmployeeAudit> GetForEmployee(long employeeId, int take = 50)
        {
            List<EmployeeAudit> history = new List<EmployeeAudit>();
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(@"
                SELECT ID, EmployeeID, UserID, Operation, Section, Field, OldValue, NewValue, At
                FROM hr_audit WHERE EmployeeID = @employeeId
                ORDER BY At DESC, ID DESC",
                new DbParam("employeeId", employeeId)))
            {
                // Read() runs before the count check. With take = 50 and 80 stored rows, the
                // reader moves onto row 51, the check fails and that row is dropped.
                while (reader.Read() && history.Count < take)
                {
                    history.Add(new EmployeeAudit
                    {
                        Id = Convert.ToInt64(reader.GetValue(0)),
                        EmployeeId = Convert.ToInt64(reader.GetValue(1)),
                        UserId = Convert.ToInt64(reader.GetValue(2)),
                        Operation = Convert.ToString(reader.GetValue(3)),
                        Section = Convert.ToString(reader.GetValue(4)),
                        Field = reader.IsDBNull(5) ? null : Convert.ToString(reader.GetValue(5)),
                        OldValue = reader.IsDBNull(6) ? null : Convert.ToString(reader.GetValue(6)),
                        NewValue = reader.IsDBNull(7) ? null : Convert.ToString(reader.GetValue(7)),
                        At = Convert.ToDateTime(reader.GetValue(8)),
                    });
                }
            }
            return history;
        }

        // O intrare de audit pentru o singură modificare.
        public static void Write(long employeeId, long userId, string operation, string section,
                                 string field = null, string oldValue = null, string newValue = null)
        {
            // A null operation or section is stored as an empty string, while a null field, old
            // value or new value becomes database NULL. Old and new values go through Truncate, so
            // at most 255 characters of each are kept.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_audit (EmployeeID, UserID, Operation, Section, Field, OldValue, NewValue, At)
                VALUES (@employeeId, @userId, @operation, @section, @field, @oldValue, @newValue, @at)",
                new DbParam("employeeId", employeeId),
                new DbParam("userId", userId),
                new DbParam("operation", operation ?? string.Empty),
                new DbParam("section", section ?? string.Empty),
                new DbParam("field", field ?? (object)DBNull.Value),
                new DbParam("oldValue", Truncate(oldValue) ?? (object)DBNull.Value),
                new DbParam("newValue", Truncate(newValue) ?? (object)DBNull.Value),
                new DbParam("at", DateTime.Now));
        }

        // Înregistrează câmpurile modificate dintr-o secțiune a fișei (doar cele care s-au schimbat față de
        // înainte). Returnează câte intrări s-au scris — 0 dacă nu s-a modificat nimic în secțiunea respectivă.
        public static int WriteFieldChanges(long employeeId, long userId, string section,
                                            IDictionary<string, string> before, IDictionary<string, string> after)
        {
            // Only keys in after are visited, so a key found only in before writes nothing.
            int written = 0;
            foreach (KeyValuePair<string, string> entry in after)
            {
                // A key missing from before leaves oldValue null, which the comparison below
                // treats as an empty string.
                before.TryGetValue(entry.Key, out string oldValue);
                // Null and empty count as equal, and the ordinal comparison makes "Ana" against
                // "ana" a change. With before {Phone:"123"} and after {Phone:"124", Email:null},
                // one Modified row is written for Phone and the method returns 1.
                if (!string.Equals(oldValue ?? string.Empty, entry.Value ?? string.Empty, StringComparison.Ordinal))
                {
                    Write(employeeId, userId, "Modified", section, entry.Key, oldValue, entry.Value);
                    written++;
                }
            }
            return written;
        }

        // Aceeași comparație ca WriteFieldChanges, dar NU scrie nimic — întoarce lista modificărilor.
        public static List<(string Field, string OldValue, string NewValue)> Diff(
            IDictionary<string, string> before, IDictionary<string, string> after)
        {
            // Uses the same loop and comparison as WriteFieldChanges, so for the same maps it
            // lists exactly the fields that method would write. The values here are not truncated.
            List<(string Field, string OldValue, string NewValue)> changes = new List<(string, string, string)>();
            foreach (KeyValuePair<string, string> entry in after)
            {
                before.TryGetValue(entry.Key, out string oldValue);
                if (!string.Equals(oldValue ?? string.Empty, entry.Value ?? string.Empty, StringComparison.Ordinal))
                {
                    changes.Add((entry.Key, oldValue, entry.Value));
                }
            }
            return changes;
        }

        /// <summary>
        /// Keeps the first 255 characters of longer text, so a 300-character value keeps characters
        /// 0 to 254. Null and shorter strings pass through unchanged.
        /// </summary>
        private static string Truncate(string value) =>
            value == null || value.Length <= 255 ? value : value.Substring(0, 255);
    }
}
