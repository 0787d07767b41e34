/*
 * Maps one row of bio_devices onto a class whose DbColumn-tagged properties the data provider
 * fills, with typed wrappers over the integer columns. Static readers fetch by ID or serial. Touch
 * is the entry point when a terminal makes contact: it updates LastSeen and LastIp, inserts an
 * unassigned row if no row matched, then re-reads the row. Save, SaveInfo and SaveStamps each
 * write only their own set of columns, so one path does not overwrite what another wrote. Delete
 * clears a device's dependent rows before the device itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// A registered biometric terminal. A new terminal is recorded on first
    /// contact with its purpose and direction unset — the operator registers
    /// it once, against the point it belongs to.
    /// </summary>
    public class BiometricDevice
    {
        /// <summary>
        /// Every SELECT uses this list, so each query fills the same properties; a new mapped
        /// property needs its column added here as well.
        /// </summary>
        private const string Columns = "ID, Serial, Name, Kind, Purpose, PointID, DirectionMode, Enabled, SyncUsers, Info, LastSeen, LastIp, AttStamp, OperStamp, CreatedAt";

        [DbColumn("ID")]
        public long Id { get; set; }

        [DbColumn("Serial")]
        public string Serial { get; set; } = string.Empty;

        [DbColumn("Name")]
        public string Name { get; set; } = string.Empty;

        [DbColumn("Kind")]
        public int KindValue { get; set; }

        [DbColumn("Purpose")]
        public int PurposeValue { get; set; }

        [DbColumn("PointID")]
        public long PointId { get; set; }

        [DbColumn("DirectionMode")]
        public int DirectionModeValue { get; set; }

        [DbColumn("Enabled")]
        public int EnabledValue { get; set; }

        /// <summary>
        /// The default of 1 matches the value Touch writes for a new row.
        /// </summary>
        [DbColumn("SyncUsers")]
        public int SyncUsersValue { get; set; } = 1;

        [DbColumn("Info")]
        public string Info { get; set; } = string.Empty;

        [DbColumn("LastSeen")]
        public DateTime? LastSeen { get; set; }

        [DbColumn("LastIp")]
        public string LastIp { get; set; } = string.Empty;

        /// <summary>
        /// Both stamps start at "0", the same text Touch inserts for a new device.
        /// </summary>
        [DbColumn("AttStamp")]
        public string AttStamp { get; set; } = "0";

        [DbColumn("OperStamp")]
        public string OperStamp { get; set; } = "0";

        [DbColumn("CreatedAt")]
        public DateTime? CreatedAt { get; set; }

        public BiometricDeviceKind Kind
        {
            // The cast accepts any stored integer, so a value outside the enum's named members
            // comes back as-is rather than failing.
            get { return (BiometricDeviceKind)KindValue; }
            set { KindValue = (int)value; }
        }

        public BiometricPurpose Purpose
        {
            get { return (BiometricPurpose)PurposeValue; }
            set { PurposeValue = (int)value; }
        }

        public BiometricDirectionMode DirectionMode
        {
            get { return (BiometricDirectionMode)DirectionModeValue; }
            set { DirectionModeValue = (int)value; }
        }

        public bool Enabled
        {
            // Any nonzero value reads as enabled, while the setter only ever writes 0 or 1.
            get { return EnabledValue != 0; }
            set { EnabledValue = value ? 1 : 0; }
        }

        public bool SyncUsers
        {
            get { return SyncUsersValue != 0; }
            set { SyncUsersValue = value ? 1 : 0; }
        }

        /// <summary>
        /// True when the device is enabled and has been given a purpose.
        /// </summary>
        public bool IsActive { get { return Enabled && Purpose != BiometricPurpose.Unassigned; } }

        public string DisplayName
        {
            // A row just created by Touch has an empty Name, so it shows its serial until an
            // operator names it.
            get { return string.IsNullOrWhiteSpace(Name) ? Serial : Name; }
        }

        /// <summary>
        /// The fingerprint format version the device prints in its own Info
        /// field, or 10 when it reports none.
        /// </summary>
        public string FingerprintVersion
        {
            get
            {
                // A null Info is treated as empty, which splits into one part and falls through to
                // "10".
                var parts = (Info ?? string.Empty).Split(',');
                var v = parts.Length > 5 ? parts[5].Trim() : string.Empty;
                // The length check is needed because All is true on an empty string. For example,
                // Info "a,b,c,d,e, 12 ,g" gives "12", while a sixth field of "12a", or five fields
                // or fewer, gives "10".
                return v.Length > 0 && v.All(char.IsDigit) ? v : "10";
            }
        }

        private static DataProvider Db
        {
            // The provider is looked up on every access, so queries use whichever provider
            // BusinessDomain holds at that moment.
            get { return BusinessDomain.DataAccessProvider; }
        }

        public static List<BiometricDevice> GetAll()
        {
            return Db.ExecuteList<BiometricDevice>(
                "SELECT " + Columns + " FROM bio_devices ORDER BY ID");
        }

        public static BiometricDevice GetById(long id)
        {
            return Db.ExecuteList<BiometricDevice>(
                "SELECT " + Columns + " FROM bio_devices WHERE ID = @id",
                new DbParam("id", id)).FirstOrDefault();
        }

        public static BiometricDevice GetBySerial(string serial)
        {
            // A null serial is searched as an empty string, and the result is null when no row
            // matches.
            return Db.ExecuteList<BiometricDevice>(
                "SELECT " + Columns + " FROM bio_devices WHERE Serial = @serial",
                new DbParam("serial", serial ?? string.Empty)).FirstOrDefault();
        }

        /// <summary>
        /// Record a sign of life from a device, creating it on first contact.
        /// An unknown serial number is the normal way a new terminal shows
        /// itself. If another request registered it between the update and
        /// the insert, the failed insert is ignored.
        /// </summary>
        public static BiometricDevice Touch(string serial, string ip, BiometricDeviceKind kind)
        {
            // Trimming and clipping to 64 before both the update and the insert keep the stored
            // serial and the later lookup identical. A null or blank serial returns null without
            // any write.
            serial = Truncate(serial?.Trim(), 64);
            if (string.IsNullOrEmpty(serial))
                return null;

            // One timestamp serves as LastSeen and, for a new row, as CreatedAt.
            var now = DateTime.Now;
            var updated = Db.ExecuteNonQuery(
                "UPDATE bio_devices SET LastSeen = @now, LastIp = @ip WHERE Serial = @serial",
                new DbParam("now", now),
                new DbParam("ip", Truncate(ip, 45)),
                new DbParam("serial", serial));

            // Zero updated rows means no device has this serial. The new row gets Purpose,
            // PointID, DirectionMode and Enabled set to 0, so IsActive stays false until an
            // operator saves it.
            if (updated == 0)
            {
                try
                {
                    Db.ExecuteNonQuery(
                        @"INSERT INTO bio_devices
                        (Serial, Name, Kind, Purpose, PointID, DirectionMode, Enabled, SyncUsers, Info, LastSeen, LastIp, AttStamp, OperStamp, CreatedAt)
                        VALUES (@serial, '', @kind, 0, 0, 0, 0, 1, '', @now, @ip, '0', '0', @now)",
                        new DbParam("serial", serial),
                        new DbParam("kind", (int)kind),
                        new DbParam("now", now),
                        new DbParam("ip", Truncate(ip, 45)));
                }
                catch (Exception) when (GetBySerial(serial) != null)
                {
                    // Another request registered it between the update and
                    // this insert; the device is known now.
                }
            }

            // The row is re-read on every path so the caller receives the database ID and all
            // stored columns.
            return GetBySerial(serial);
        }

        /// <summary>
        /// True when at least one registered device has this purpose.
        /// </summary>
        public static bool AnyFor(BiometricPurpose purpose)
        {
            // Only Purpose is filtered, so disabled devices count too.
            return Db.ExecuteScalar<long>(
                "SELECT COUNT(*) FROM bio_devices WHERE Purpose = @purpose",
                new DbParam("purpose", (int)purpose)) > 0;
        }

        public void Save()
        {
            // Serial, Kind, Info, LastSeen, LastIp and the stamps are left out, so saving an
            // object loaded earlier does not roll back values Touch or the other writers stored
            // since. The name is clipped to 100 characters in the database, but the property keeps
            // the full text.
            Db.ExecuteNonQuery(
                @"UPDATE bio_devices SET Name = @name, Purpose = @purpose, PointID = @point,
                DirectionMode = @direction, Enabled = @enabled, SyncUsers = @sync WHERE ID = @id",
                new DbParam("name", Truncate(Name, 100)),
                new DbParam("purpose", PurposeValue),
                new DbParam("point", PointId),
                new DbParam("direction", DirectionModeValue),
                new DbParam("enabled", EnabledValue),
                new DbParam("sync", SyncUsersValue),
                new DbParam("id", Id));
        }

        public void SaveInfo(string info)
        {
            // The clipped text is kept in the property too, so FingerprintVersion reads the same
            // Info the database holds.
            Info = Truncate(info, 500);
            Db.ExecuteNonQuery(
                "UPDATE bio_devices SET Info = @info WHERE ID = @id",
                new DbParam("info", Info),
                new DbParam("id", Id));
        }

        public void SaveStamps(string attStamp, string operStamp)
        {
            // A null argument keeps the current in-memory stamp, and that stamp is still written
            // back with the other one.
            if (attStamp != null)
                AttStamp = Truncate(attStamp, 30);
            if (operStamp != null)
                OperStamp = Truncate(operStamp, 30);

            Db.ExecuteNonQuery(
                "UPDATE bio_devices SET AttStamp = @att, OperStamp = @oper WHERE ID = @id",
                new DbParam("att", AttStamp),
                new DbParam("oper", OperStamp),
                new DbParam("id", Id));
        }

        public static void Delete(long id)
        {
            // Command rows and device-user rows that point at this ID are removed before the
            // device row, so none are left referring to a missing device.
            Db.ExecuteNonQuery("DELETE FROM bio_commands WHERE DeviceID = @id", new DbParam("id", id));
            Db.ExecuteNonQuery("DELETE FROM bio_device_users WHERE DeviceID = @id", new DbParam("id", id));
            Db.ExecuteNonQuery("DELETE FROM bio_devices WHERE ID = @id", new DbParam("id", id));
        }

        internal static string Truncate(string value, int length)
        {
            // Null becomes empty, so the result is never null. For example, a 70-character serial
            // clipped to 64 keeps its first 64 characters.
            value = value ?? string.Empty;
            return value.Length <= length ? value : value.Substring(0, length);
        }
    }
}
