using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Warehouse.Business.Entities;
using Warehouse.Business.Hr;
using Warehouse.Business.Resv;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// Keeps the users who are enrolled in a terminal equal to those who have the right to
    /// identify themselves there.
    ///
    /// Only what changed is sent: the hash of what was last sent for each user is compared
    /// with the current one.
    /// </summary>
    public static class BiometricUserSync
    {
        /// <summary>
        /// Minimum time between two syncs of the same terminal.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Kept in memory only, so after a restart every terminal is due at once; always accessed
        /// under its own lock.
        /// </summary>
        private static readonly Dictionary<long, DateTime> lastSync = new Dictionary<long, DateTime>();

        /// <summary>
        /// Makes the next check sync one terminal, or all of them, without waiting for the interval.
        /// </summary>
        public static void RequestSync(long? deviceId = null)
        {
            lock (lastSync)
            {
                if (deviceId != null)
                {
                    lastSync.Remove(deviceId.Value);
                    return;
                }
                lastSync.Clear();
            }
        }

        /// <summary>
        /// Syncs the terminal if it is active, syncs users and the interval has passed.
        /// Returns how many users were queued.
        /// </summary>
        public static int SyncIfDue(BiometricDevice device)
        {
            if (device == null || device.IsActive == false || device.SyncUsers == false)
            {
                return 0;
            }
            DateTime now = DateTime.Now;
            // The timestamp is claimed under the lock before syncing, so two concurrent calls for
            // one terminal do not both sync.
            lock (lastSync)
            {
                if (lastSync.TryGetValue(device.Id, out DateTime previous) && now - previous < Interval)
                {
                    return 0;
                }
                // Set even if Sync then throws, so a failing terminal is only tried again after
                // the interval.
                lastSync[device.Id] = now;
            }
            return Sync(device);
        }

        /// <summary>
        /// Queues the commands that bring the terminal in line: deletes users who should not be
        /// there and sends users whose data or fingers changed. Returns how many users were queued.
        /// </summary>
        public static int Sync(BiometricDevice device)
        {
            Dictionary<string, string> deviceUsers = BiometricDeviceUser.GetForDevice(device.Id);
            // Only templates in a format the terminal accepts are sent and hashed, so a change of
            // FingerprintVersion changes the hashes.
            ILookup<string, BiometricTemplate> templates = BiometricTemplate.GetAll()
                .Where(t => ZkAdmsProtocol.Accepts(device.FingerprintVersion, t))
                .ToLookup(t => t.DeviceUserId);

            int queued = 0;
            List<Wanted> wanted = WantedUsers(device).ToList();

            // Enrolled users who are no longer wanted at all are deleted from the terminal.
            foreach (string deviceUserId in deviceUsers.Keys.Except(wanted.Select(w => w.UserId)).ToList())
            {
                BiometricCommand.Enqueue(device.Id, ZkAdmsProtocol.DeleteUser(deviceUserId));
                BiometricDeviceUser.Remove(device.Id, deviceUserId);
                queued++;
            }

            foreach (Wanted user in wanted)
            {
                deviceUsers.TryGetValue(user.UserId, out string stored);
                List<BiometricTemplate> fingers = templates[user.UserId].OrderBy(t => t.Finger).ToList();

                if (user.Allowed == false)
                {
                    // A user who may no longer enter is removed from the terminal.
                    if (stored != null)
                    {
                        BiometricCommand.Enqueue(device.Id, ZkAdmsProtocol.DeleteUser(user.UserId));
                        BiometricDeviceUser.Remove(device.Id, user.UserId);
                        queued++;
                    }
                    continue;
                }

                // Fingers are sorted first, so the hash does not depend on the order they were
                // read in.
                string hash = Hash(user, fingers);
                if (hash == stored)
                {
                    continue;
                }
                BiometricCommand.Enqueue(device.Id, ZkAdmsProtocol.UpdateUser(user.UserId, user.Name, user.Card));
                foreach (BiometricTemplate finger in fingers)
                {
                    BiometricCommand.Enqueue(device.Id, ZkAdmsProtocol.UpdateTemplate(finger));
                }
                // The hash is stored when the commands are queued, not when the terminal confirms
                // them, so a failed command is not resent until the data changes or the device is
                // forgotten.
                BiometricDeviceUser.Set(device.Id, user.UserId, hash);
                queued++;
            }
            return queued;
        }

        /// <summary>
        /// Who should be inside this terminal, according to its purpose.
        /// </summary>
        private static IEnumerable<Wanted> WantedUsers(BiometricDevice device)
        {
            DateTime today = DateTime.Today;
            foreach (BiometricIdentity identity in BiometricIdentity.GetAll())
            {
                // Employees go only to time clocks and partners only to gym terminals; every other
                // pairing is skipped.
                if (device.Purpose == BiometricPurpose.TimeClock && identity.PersonKind == BiometricPersonKind.Employee)
                {
                    Employee employee = Employee.GetById(identity.PersonId);
                    if (employee != null)
                    {
                        yield return new Wanted
                        {
                            UserId = identity.DeviceUserId,
                            Name = employee.FullName,
                            Allowed = employee.IsActive
                        };
                    }
                }
                else if (device.Purpose == BiometricPurpose.Gym && identity.PersonKind == BiometricPersonKind.Partner)
                {
                    MemberStatus status = GymService.GetStatus(identity.PersonId, today);
                    Partner partner = status?.Partner;
                    if (partner == null)
                    {
                        continue;
                    }
                    yield return new Wanted
                    {
                        UserId = identity.DeviceUserId,
                        Name = partner.Name,
                        // The card goes along, so members can also identify with their badge.
                        Card = partner.CardNumber,
                        Allowed = partner.Deleted == false && status.MayEnter
                    };
                }
            }
        }

        /// <summary>
        /// Hash of what the terminal receives for the user: the name as sent, the card
        /// and the fingers.
        /// </summary>
        private static string Hash(Wanted user, IEnumerable<BiometricTemplate> fingers)
        {
            var builder = new StringBuilder();
            // The name is cleaned and cut to 24 characters as the terminal receives it, so a
            // change beyond that length does not trigger a resend.
            builder.Append(ZkAdmsProtocol.Clean(user.Name, 24)).Append('|').Append(ZkAdmsProtocol.IsCard(user.Card) ? user.Card.Trim() : string.Empty);
            foreach (BiometricTemplate finger in fingers)
            {
                builder.Append('|').Append(finger.Finger).Append(':').Append(finger.Format).Append(':').Append(finger.Data);
            }
            using (SHA256 sha = SHA256.Create())
            {
                // The input is encoded as UTF-8 and the SHA-256 result stored as Base64, 44
                // characters long.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString())));
            }
        }

        private sealed class Wanted
        {
            public string UserId;

            public string Name;

            public string Card;

            public bool Allowed;
        }
    }
}
