using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// What we have enrolled in each terminal: a hash of the user and of
    /// their fingers.
    ///
    /// Instead of asking each terminal whose fingerprints it holds, we remember what
    /// we sent: the stored hash is compared with the current one and, if it is
    /// different, the terminal receives the updated data.
    /// </summary>
    public class BiometricDeviceUser
    {
        [DbColumn("DeviceUserID")]
        public string DeviceUserId { get; set; } = string.Empty;

        [DbColumn("Hash")]
        public string Hash { get; set; } = string.Empty;

        private static DataProvider Db
        {
            get { return BusinessDomain.DataAccessProvider; }
        }

        public static Dictionary<string, string> GetForDevice(long deviceId)
        {
            // If the table holds duplicate rows for one user, the first hash read wins and the
            // rest are dropped.
            return Db.ExecuteList<BiometricDeviceUser>(
                "SELECT DeviceUserID, Hash FROM bio_device_users WHERE DeviceID = @device", new DbParam("device", deviceId))
                .GroupBy(u => u.DeviceUserId)
                .ToDictionary(g => g.Key, g => g.First().Hash);
        }

        /// <summary>
        /// Upsert: an update is tried first, and the insert only runs when no row matched.
        /// </summary>
        public static void Set(long deviceId, string deviceUserId, string hash)
        {
            // The Replace folds the WHERE clause onto the same line as the SET clause.
            if (Db.ExecuteNonQuery(@"UPDATE bio_device_users SET Hash = @hash, UpdatedAt = @now
                WHERE DeviceID = @device AND DeviceUserID = @user".Replace("\n                WHERE", " WHERE"),
                new DbParam("hash", hash), new DbParam("now", DateTime.Now),
                new DbParam("device", deviceId), new DbParam("user", deviceUserId)) == 0)
            {
                Db.ExecuteNonQuery(
                    @"INSERT INTO bio_device_users (DeviceID, DeviceUserID, Hash, UpdatedAt)
                    VALUES (@device, @user, @hash, @now)",
                    new DbParam("device", deviceId), new DbParam("user", deviceUserId),
                    new DbParam("hash", hash), new DbParam("now", DateTime.Now));
            }
        }

        public static void Remove(long deviceId, string deviceUserId)
        {
            Db.ExecuteNonQuery("DELETE FROM bio_device_users WHERE DeviceID = @device AND DeviceUserID = @user",
                new DbParam("device", deviceId), new DbParam("user", deviceUserId));
        }

        /// <summary>
        /// Forget everything we assumed had been sent to the terminal.
        /// </summary>
        public static void ForgetDevice(long deviceId)
        {
            // After this every wanted user has no stored hash, so the next sync sends them all
            // again.
            Db.ExecuteNonQuery("DELETE FROM bio_device_users WHERE DeviceID = @device",
                new DbParam("device", deviceId));
        }
    }
}
