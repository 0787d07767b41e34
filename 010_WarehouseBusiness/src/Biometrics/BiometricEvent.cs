using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// One time-log row as reported by a terminal. The raw row is stored
    /// before anything else is done with it, and inserts are de-duplicated
    /// on (device, user, punch time) so a replayed row is not stored twice.
    /// </summary>
    public class BiometricEvent
    {
        private const string Columns = "ID, DeviceID, DeviceUserID, At, Status, VerifyMode, Result, Message, CreatedAt";

        [DbColumn("ID")]
        public long Id { get; set; }

        [DbColumn("DeviceID")]
        public long DeviceId { get; set; }

        [DbColumn("DeviceUserID")]
        public string DeviceUserId { get; set; } = string.Empty;

        [DbColumn("At")]
        public DateTime At { get; set; }

        [DbColumn("Status")]
        public int Status { get; set; }

        [DbColumn("VerifyMode")]
        public int VerifyMode { get; set; }

        [DbColumn("Result")]
        public int ResultValue { get; set; }

        [DbColumn("Message")]
        public string Message { get; set; } = string.Empty;

        [DbColumn("CreatedAt")]
        public DateTime? CreatedAt { get; set; }

        public BiometricEventResult Result
        {
            get { return (BiometricEventResult)ResultValue; }
            set { ResultValue = (int)value; }
        }

        /// <summary>
        /// True when the raw status is one of the leaving statuses (1, 2 or 5).
        /// </summary>
        public bool IsOutKey
        {
            // Status is the raw value sent by the terminal; any status other than 1, 2 or 5 counts
            // as not leaving.
            get { return Status == 1 || Status == 2 || Status == 5; }
        }

        private static DataProvider Db
        {
            get { return BusinessDomain.DataAccessProvider; }
        }

        /// <summary>
        /// Stores the row. Returns false when this punch was already known —
        /// either found before the insert or recorded by a concurrent request.
        /// </summary>
        public bool Insert()
        {
            // Truncated before Exists so the duplicate check and the insert use the same
            // 20-character value.
            DeviceUserId = BiometricDevice.Truncate(DeviceUserId, 20);

            if (Exists())
                return false;

            try
            {
                Db.ExecuteNonQuery(
                    @"INSERT INTO bio_events (DeviceID, DeviceUserID, At, Status, VerifyMode, Result, Message, CreatedAt)
                    VALUES (@device, @user, @at, @status, @verify, @result, @message, @now)",
                    new DbParam("device", DeviceId),
                    new DbParam("user", DeviceUserId),
                    new DbParam("at", At),
                    new DbParam("status", Status),
                    new DbParam("verify", VerifyMode),
                    new DbParam("result", ResultValue),
                    new DbParam("message", BiometricDevice.Truncate(Message, 255)),
                    new DbParam("now", DateTime.Now));
            }
            catch (Exception) when (Exists())
            {
                // A concurrent request recorded the same punch between the
                // check and the insert.
                return false;
            }

            // ID is found by the dedup key rather than a last-insert call, which works because
            // that key identifies one row.
            Id = Db.ExecuteScalar<long>(
                "SELECT ID FROM bio_events WHERE DeviceID = @device AND DeviceUserID = @user AND At = @at",
                new DbParam("device", DeviceId),
                new DbParam("user", DeviceUserId),
                new DbParam("at", At));
            return true;
        }

        private bool Exists()
        {
            var count = Db.ExecuteScalar<long>(
                "SELECT COUNT(*) FROM bio_events WHERE DeviceID = @device AND DeviceUserID = @user AND At = @at",
                new DbParam("device", DeviceId),
                new DbParam("user", DeviceUserId),
                new DbParam("at", At));
            return count > 0;
        }

        public void SaveResult(BiometricEventResult result, string message)
        {
            Result = result;
            Message = BiometricDevice.Truncate(message, 255);
            Db.ExecuteNonQuery(
                "UPDATE bio_events SET Result = @result, Message = @message WHERE ID = @id",
                new DbParam("result", ResultValue),
                new DbParam("message", Message),
                new DbParam("id", Id));
        }

        /// <summary>
        /// Only the last 31 days are read, and the limit is applied in memory after the query.
        /// </summary>
        public static List<BiometricEvent> GetRecent(int count)
        {
            return Db.ExecuteList<BiometricEvent>(
                    "SELECT " + Columns + " FROM bio_events WHERE At >= @from ORDER BY At DESC, ID DESC",
                    new DbParam("from", DateTime.Today.AddDays(-31)))
                .Take(count).ToList();
        }

        /// <summary>
        /// Punches that were read from a device but could not be applied
        /// as-is, waiting for their member to be assigned or corrected.
        /// Taken in the order the punches were made so a corrected earlier
        /// punch settles before a later one is tried against it. Optionally
        /// limited to one device, one number and/or to recent rows.
        /// </summary>
        public static List<BiometricEvent> GetRetryable(long? deviceId = null, string deviceUserId = null, DateTime? since = null)
        {
            // Result values 0, 2 and 4 are the states still awaiting a match; applied rows are
            // left out.
            var sql = "SELECT " + Columns + " FROM bio_events WHERE Result IN (0, 2, 4)";
            var args = new List<DbParam>();

            if (since != null)
            {
                sql += " AND At >= @since";
                args.Add(new DbParam("since", since.Value));
            }
            if (deviceId != null)
            {
                sql += " AND DeviceID = @device";
                args.Add(new DbParam("device", deviceId.Value));
            }
            if (deviceUserId != null)
            {
                // Matched exactly, so the caller must pass the number as stored (up to 20
                // characters).
                sql += " AND DeviceUserID = @user";
                args.Add(new DbParam("user", deviceUserId));
            }

            return Db.ExecuteList<BiometricEvent>(
                sql + " ORDER BY At, ID",
                args.ToArray());
        }

        /// <summary>
        /// Terminal numbers that have punched in but cannot be matched to a
        /// member, each with its latest punch. Most recent number first.
        /// </summary>
        public static List<KeyValuePair<string, DateTime>> GetUnknownUsers()
        {
            var events = Db.ExecuteList<BiometricEvent>(
                "SELECT " + Columns + " FROM bio_events WHERE Result = 2");

            return events
                .GroupBy(e => e.DeviceUserId)
                .Select(g => new KeyValuePair<string, DateTime>(g.Key, g.Max(e => e.At)))
                .OrderByDescending(p => p.Value)
                .ToList();
        }
    }
}
