using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// Links a terminal number to the employee or system user it stands for.
    /// The number is chosen once — from the member's employee code where
    /// possible — and the same text is used on every device that needs to
    /// recognise that person.
    /// </summary>
    public class BiometricIdentity
    {
        private const string Columns = "ID, DeviceUserID, PersonKind, PersonID, CreatedAt";

        /// <summary>
        /// How many days back rejected punches are retried once a person's
        /// terminal number is set.
        /// </summary>
        public const int RetryDays = 7;

        [DbColumn("ID")]
        public long Id { get; set; }

        [DbColumn("DeviceUserID")]
        public string DeviceUserId { get; set; } = string.Empty;

        [DbColumn("PersonKind")]
        public int PersonKindValue { get; set; }

        [DbColumn("PersonID")]
        public long PersonId { get; set; }

        [DbColumn("CreatedAt")]
        public DateTime? CreatedAt { get; set; }

        public BiometricPersonKind PersonKind
        {
            get { return (BiometricPersonKind)PersonKindValue; }
            set { PersonKindValue = (int)value; }
        }

        private static DataProvider Db
        {
            get { return BusinessDomain.DataAccessProvider; }
        }

        public static List<BiometricIdentity> GetAll()
        {
            return Db.ExecuteList<BiometricIdentity>(
                "SELECT " + Columns + " FROM bio_identities ORDER BY ID");
        }

        public static BiometricIdentity GetByUser(string deviceUserId)
        {
            return Db.ExecuteList<BiometricIdentity>(
                "SELECT " + Columns + " FROM bio_identities WHERE DeviceUserID = @user",
                new DbParam("user", deviceUserId ?? string.Empty)).FirstOrDefault();
        }

        public static BiometricIdentity GetByPerson(BiometricPersonKind kind, long personId)
        {
            return Db.ExecuteList<BiometricIdentity>(
                "SELECT " + Columns + " FROM bio_identities WHERE PersonKind = @kind AND PersonID = @person",
                new DbParam("kind", (int)kind),
                new DbParam("person", personId)).FirstOrDefault();
        }

        /// <summary>
        /// True when the text is a terminal number the device will accept:
        /// up to nine digits, not all of them zero.
        /// </summary>
        public static bool IsValidUserId(string deviceUserId)
        {
            // Nine digits keeps every valid number well inside the long range used by
            // SuggestUserId.
            if (string.IsNullOrEmpty(deviceUserId) || deviceUserId.Length > 9)
                return false;
            foreach (var c in deviceUserId)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            // Leading zeros are allowed but "000" is rejected, since nothing would remain once
            // they are stripped.
            return deviceUserId.TrimStart('0').Length > 0;
        }

        /// <summary>
        /// The number a member should be given — their employee code with
        /// leading zeros dropped when that still makes a valid, free number.
        /// Codes such as EMP025 carry a prefix the device has no place for, so
        /// the suggestion depends on what is already taken rather than on the
        /// code alone.
        /// </summary>
        public static string SuggestUserId(string code)
        {
            var taken = new HashSet<string>(GetAll().Select(i => i.DeviceUserId));
            // Leading zeros are dropped to match how numbers are stored, e.g. code "0025" is
            // suggested as "25".
            code = (code ?? string.Empty).Trim().TrimStart('0');

            if (IsValidUserId(code) && !taken.Contains(code))
                return code;

            // Otherwise the smallest number above every one already in use.
            var highest = taken.Select(u => { long n; return long.TryParse(u, out n) ? n : 0L; })
                .DefaultIfEmpty(0).Max();
            return (highest + 1).ToString();
        }

        /// <summary>
        /// Returns null when the number is free, or is already this person's;
        /// otherwise the error to show. Used by the editor to stop a duplicate
        /// before it is saved.
        /// </summary>
        public static string Validate(string deviceUserId, BiometricPersonKind kind, long personId)
        {
            // Empty input is accepted because SetNumber treats it as clearing the number.
            deviceUserId = (deviceUserId ?? string.Empty).Trim().TrimStart('0');
            if (deviceUserId.Length == 0)
                return null;

            if (!IsValidUserId(deviceUserId))
                return Translator.GetString("The terminal number must be a number of up to 9 digits.");

            var existing = GetByUser(deviceUserId);
            if (existing != null && (existing.PersonKind != kind || existing.PersonId != personId))
                return Translator.GetString("That terminal number already belongs to someone else.");
            return null;
        }

        /// <summary>
        /// Set — or clear — a person's terminal number, and send it out to the
        /// devices if it changed.
        ///
        /// Saving the same number again touches nothing.
        /// </summary>
        public static string SetNumber(string deviceUserId, BiometricPersonKind kind, long personId, long userId)
        {
            // Numbers are normalised the same way in Validate, SetNumber and Assign, so "007" and
            // "7" are the same number everywhere.
            deviceUserId = (deviceUserId ?? string.Empty).Trim().TrimStart('0');

            var existing = GetByPerson(kind, personId);
            // An empty number removes the person's identity; devices are asked to sync only when
            // there was one to remove.
            if (deviceUserId.Length == 0)
            {
                if (existing != null)
                {
                    Delete(existing.Id);
                    BiometricUserSync.RequestSync();
                }
                return null;
            }

            // Nothing to push when the number the device already has is the one
            // wanted, so saving a person unchanged stays quiet.
            if (existing != null && existing.DeviceUserId == deviceUserId)
                return null;

            var error = Assign(deviceUserId, kind, personId);
            if (error != null)
                return error;

            BiometricUserSync.RequestSync();

            // Punches rejected while this number was unknown can be matched
            // now, so they are retried — limited to the retry window.
            BiometricRouter.Retry(userId, null, deviceUserId, DateTime.Today.AddDays(-RetryDays));
            return null;
        }

        /// <summary>
        /// Writes a person's terminal number into the identity table without
        /// pushing anything to the devices.
        /// </summary>
        public static string Assign(string deviceUserId, BiometricPersonKind kind, long personId)
        {
            deviceUserId = (deviceUserId ?? string.Empty).Trim().TrimStart('0');

            if (!IsValidUserId(deviceUserId))
                return Translator.GetString("The terminal number must be a number of up to 9 digits.");
            if (kind == BiometricPersonKind.None || personId <= 0)
                return Translator.GetString("Choose the person.");

            // One number per person, and one person per number.
            var byUser = GetByUser(deviceUserId);
            if (byUser != null && (byUser.PersonKind != kind || byUser.PersonId != personId))
                return Translator.GetString("That terminal number already belongs to someone else.");
            // The number is already this person's, so nothing is written and CreatedAt stays as it
            // was.
            if (byUser != null)
                return null;

            // Removing the person's old row first keeps one number per person when the number
            // changes.
            Db.ExecuteNonQuery(
                "DELETE FROM bio_identities WHERE PersonKind = @kind AND PersonID = @person",
                new DbParam("kind", (int)kind),
                new DbParam("person", personId));

            Db.ExecuteNonQuery(
                @"INSERT INTO bio_identities (DeviceUserID, PersonKind, PersonID, CreatedAt)
                VALUES (@user, @kind, @person, @now)",
                new DbParam("user", deviceUserId),
                new DbParam("kind", (int)kind),
                new DbParam("person", personId),
                new DbParam("now", DateTime.Now));

            return null;
        }

        public static void Delete(long id)
        {
            Db.ExecuteNonQuery("DELETE FROM bio_identities WHERE ID = @id", new DbParam("id", id));
        }
    }
}
