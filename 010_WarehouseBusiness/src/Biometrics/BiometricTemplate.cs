/*
 * Stores fingerprint templates in bio_templates, keyed by terminal number, finger and format.
 * GetAll and GetByUser read rows, and DeleteByUser clears every row for one number. Save is the
 * only writer in the class: it reads the rows for the key, then returns without writing if the
 * data is unchanged, updates the first row found, or inserts a new one. When several rows share a
 * key, only the first one read is compared and updated.
 */
using System;
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// A fingerprint template stored for a terminal number, one per finger
    /// and format.
    /// </summary>
    public class BiometricTemplate
    {
        /// <summary>
        /// The column list shared by the SELECT queries in this class.
        /// </summary>
        private const string Columns = "ID, DeviceUserID, Finger, Format, Data, UpdatedAt";

        [DbColumn("ID")]
        public long Id { get; set; }

        [DbColumn("DeviceUserID")]
        public string DeviceUserId { get; set; } = string.Empty;

        [DbColumn("Finger")]
        public int Finger { get; set; }

        [DbColumn("Format")]
        public string Format { get; set; } = string.Empty;

        [DbColumn("Data")]
        public string Data { get; set; } = string.Empty;

        [DbColumn("UpdatedAt")]
        public DateTime? UpdatedAt { get; set; }

        private static DataProvider Db
        {
            get { return BusinessDomain.DataAccessProvider; }
        }

        public static List<BiometricTemplate> GetAll()
        {
            return Db.ExecuteList<BiometricTemplate>(
                "SELECT " + Columns + " FROM bio_templates");
        }

        public static List<BiometricTemplate> GetByUser(string deviceUserId)
        {
            // A null number is searched as an empty string, and the result is an empty list when
            // nothing matches.
            return Db.ExecuteList<BiometricTemplate>(
                "SELECT " + Columns + " FROM bio_templates WHERE DeviceUserID = @user",
                new DbParam("user", deviceUserId ?? string.Empty));
        }

        /// <summary>
        /// Keeps a single template per (user, finger, format) — a re-enrolled
        /// finger replaces the old one rather than sitting beside it.
        ///
        /// Returns false when exactly this data is already stored.
        /// </summary>
        public static bool Save(string deviceUserId, int finger, string format, string data)
        {
            // All three parts of the key must match exactly, and the arguments are passed as
            // given, without the null-to-empty handling used by GetByUser.
            var existing = Db.ExecuteList<BiometricTemplate>(
                "SELECT " + Columns + " FROM bio_templates WHERE DeviceUserID = @user AND Finger = @finger AND Format = @format",
                new DbParam("user", deviceUserId),
                new DbParam("finger", finger),
                new DbParam("format", format));

            // Data is compared as exact text. Saving an unchanged template therefore writes
            // nothing, so UpdatedAt keeps the time of the last real change.
            if (existing.Count > 0 && existing[0].Data == data)
                return false;

            if (existing.Count > 0)
            {
                // The update targets the existing row's ID, so the row keeps its ID while its data
                // and time change.
                Db.ExecuteNonQuery(
                    "UPDATE bio_templates SET Data = @data, UpdatedAt = @now WHERE ID = @id",
                    new DbParam("data", data),
                    new DbParam("now", DateTime.Now),
                    new DbParam("id", existing[0].Id));
                return true;
            }

            // Reached only when no row holds this key, so the first enrolment of a finger in a
            // format creates the row.
            Db.ExecuteNonQuery(
                @"INSERT INTO bio_templates (DeviceUserID, Finger, Format, Data, UpdatedAt)
                    VALUES (@user, @finger, @format, @data, @now)",
                new DbParam("user", deviceUserId),
                new DbParam("finger", finger),
                new DbParam("format", format),
                new DbParam("data", data),
                new DbParam("now", DateTime.Now));
            return true;
        }

        /// <summary>
        /// Removes every template held for one terminal number.
        /// </summary>
        public static void DeleteByUser(string deviceUserId)
        {
            // A null number becomes an empty string, matching how GetByUser searches.
            Db.ExecuteNonQuery(
                "DELETE FROM bio_templates WHERE DeviceUserID = @user",
                new DbParam("user", deviceUserId ?? string.Empty));
        }
    }
}
