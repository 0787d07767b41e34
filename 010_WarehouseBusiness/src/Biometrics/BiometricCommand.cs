using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// Queue entity: commands that the middleware puts in the hands of the devices.
    ///
    /// The device only gets things if it asks, so the queue holds the commands to
    /// execute (enroll a user, delete a user) and what the terminal answered.
    /// </summary>
    public class BiometricCommand
    {
        /// <summary>
        /// The column order here must match the DbColumn properties, since ExecuteList maps each
        /// selected column onto them.
        /// </summary>
        private const string Columns = "ID, DeviceID, Command, State, ReturnCode, CreatedAt, SentAt, DoneAt";

        /// <summary>
        /// How long a "SENT" command waits before being offered again.
        /// </summary>
        private static readonly TimeSpan ResendAfter = TimeSpan.FromMinutes(5);

        [DbColumn("ID")]
        public long Id { get; set; }

        [DbColumn("DeviceID")]
        public long DeviceId { get; set; }

        [DbColumn("Command")]
        public string Command { get; set; } = string.Empty;

        [DbColumn("State")]
        public int StateValue { get; set; }

        /// <summary>
        /// Typed view over StateValue; 0 is queued, 1 sent, 2 done, 3 failed, going by the SQL in
        /// this class.
        /// </summary>
        public BiometricCommandState State
        {
            get { return (BiometricCommandState)StateValue; }
            set { StateValue = (int)value; }
        }

        /// <summary>
        /// What the terminal returned. Zero or more is a success.
        /// </summary>
        [DbColumn("ReturnCode")]
        public int ReturnCode { get; set; }

        [DbColumn("CreatedAt")]
        public DateTime? CreatedAt { get; set; }

        [DbColumn("SentAt")]
        public DateTime? SentAt { get; set; }

        [DbColumn("DoneAt")]
        public DateTime? DoneAt { get; set; }

        private static DataProvider Db
        {
            get { return BusinessDomain.DataAccessProvider; }
        }

        public static void Enqueue(long deviceId, string command)
        {
            // Every new command starts queued (State 0) with no SentAt, so TakeNext offers it on
            // the next request.
            Db.ExecuteNonQuery(@"INSERT INTO bio_commands (DeviceID, Command, State, ReturnCode, CreatedAt)
                VALUES (@device, @command, 0, 0, @now)",
                new DbParam("device", deviceId),
                new DbParam("command", command),
                new DbParam("now", DateTime.Now));
        }

        /// <summary>
        /// Takes the next commands to deliver to the terminal, in order, and marks them as sent.
        ///
        /// SENT commands are offered again if they have waited too long without an answer.
        /// </summary>
        public static List<BiometricCommand> TakeNext(long deviceId, int max)
        {
            DateTime now = DateTime.Now;
            // The limit is applied after the query, so every eligible row is read before Take
            // keeps the first max.
            List<BiometricCommand> commands = Db.ExecuteList<BiometricCommand>(
                "SELECT " + Columns + " FROM bio_commands WHERE DeviceID = @device AND (State = 0 OR (State = 1 AND SentAt < @resend)) ORDER BY ID",
                new DbParam("device", deviceId),
                new DbParam("resend", now - ResendAfter))
                .Take(max)
                .ToList();

            // Each taken row is stamped with the same time, so a batch becomes eligible for resend
            // together, five minutes later.
            foreach (BiometricCommand command in commands)
            {
                Db.ExecuteNonQuery("UPDATE bio_commands SET State = 1, SentAt = @now WHERE ID = @id",
                    new DbParam("now", now), new DbParam("id", command.Id));
            }
            return commands;
        }

        public static void Answer(long deviceId, long id, int returnCode)
        {
            // The DeviceID filter keeps one terminal from answering another terminal's command; a
            // negative code marks it failed (3), zero or more marks it done (2).
            Db.ExecuteNonQuery(
                "UPDATE bio_commands SET State = @state, ReturnCode = @code, DoneAt = @now WHERE ID = @id AND DeviceID = @device",
                new DbParam("state", returnCode >= 0 ? 2 : 3),
                new DbParam("code", returnCode),
                new DbParam("now", DateTime.Now),
                new DbParam("id", id),
                new DbParam("device", deviceId));
        }

        public static int CountPending(long deviceId)
        {
            // Sent but unanswered commands count as pending too, since they may still be resent.
            return (int)Db.ExecuteScalar<long>(
                "SELECT COUNT(*) FROM bio_commands WHERE DeviceID = @device AND State IN (0, 1)",
                new DbParam("device", deviceId));
        }

        /// <summary>
        /// Removes done and failed commands older than a month.
        /// </summary>
        public static void Prune()
        {
            // Only finished rows (2 or 3) are removed; queued or sent rows stay however old they
            // are.
            Db.ExecuteNonQuery("DELETE FROM bio_commands WHERE State IN (2, 3) AND DoneAt < @before",
                new DbParam("before", DateTime.Now.AddDays(-31)));
        }
    }
}
