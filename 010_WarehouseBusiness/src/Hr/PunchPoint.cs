using System;
using System.Net;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Hr
{
    /// <summary>
    /// Punto físico en el que una aplicación externa registra fichajes
    /// en nombre de un trabajador, identificado por su código.
    /// </summary>
    public class PunchPoint
    {
        [DbColumn(DataField.HrPunchPointId)]
        public long Id { get => id; set => id = value; }
        private long id = -1;

        [DbColumn(DataField.HrPunchPointName, 255)]
        public string Name { get; set; } = string.Empty;

        /// <summary>Token de acceso de la aplicación; se genera solo al guardar.</summary>
        [DbColumn(DataField.HrPunchPointToken, 64)]
        public string Token { get; set; } = string.Empty;

        [DbColumn(DataField.HrPunchPointIsActive)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// IPs admitidas, separadas por comas. Admite IPs sueltas y redes CIDR
        /// (p.ej. «192.168.1.0/24»). Vacío = sin restricción.
        /// </summary>
        [DbColumn(DataField.HrPunchPointAllowedIps, 500)]
        public string AllowedIps { get; set; }

        /// <summary>Exigir geolocalización al fichar.</summary>
        [DbColumn(DataField.HrPunchPointRequireLocation)]
        public bool RequireLocation { get; set; }

        [DbColumn(DataField.HrPunchPointCenterLat)]
        public double? CenterLat { get; set; }

        [DbColumn(DataField.HrPunchPointCenterLng)]
        public double? CenterLng { get; set; }

        /// <summary>Radio permitido en metros; solo aplica si <see cref="RequireLocation"/>.</summary>
        [DbColumn(DataField.HrPunchPointRadiusMeters)]
        public int RadiusMeters { get; set; }

        /// <summary>Exigir fotografía al fichar.</summary>
        [DbColumn(DataField.HrPunchPointRequirePhoto)]
        public bool RequirePhoto { get; set; }

        /// <summary>Punto solo de entrada.</summary>
        [DbColumn(DataField.HrPunchPointEntryOnly)]
        public bool EntryOnly { get; set; }

        [DbColumn(DataField.HrPunchPointCreatedAt)]
        public DateTime CreatedAt { get; set; }

        /// <summary>True si la coordenada cae dentro del perímetro del punto.</summary>
        public bool WithinArea(double latitude, double longitude)
        {
            // The check passes when location is not required or the area is incomplete: no radius
            // or no centre means no restriction.
            if (!RequireLocation || RadiusMeters <= 0 || !CenterLat.HasValue || !CenterLng.HasValue)
            {
                return true;
            }

            // The haversine formula gives the great-circle distance in metres on a sphere with a
            // mean Earth radius of 6,371 km.
            const double earthRadius = 6371000;
            double dLat = (latitude - CenterLat.Value) * Math.PI / 180;
            double dLon = (longitude - CenterLng.Value) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(CenterLat.Value * Math.PI / 180) * Math.Cos(latitude * Math.PI / 180) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return earthRadius * c <= RadiusMeters;
        }

        /// <summary>
        /// True si la IP está en la lista blanca. Una lista vacía no restringe.
        /// </summary>
        /// <remarks>
        /// Acepta entradas sueltas y redes CIDR.
        /// </remarks>
        public bool AdmitsIp(string ip)
        {
            // An empty or blank list admits any caller, even one with no IP.
            if (string.IsNullOrWhiteSpace(AllowedIps))
            {
                return true;
            }
            // With a list present, a missing or unparseable client IP is always rejected.
            if (string.IsNullOrWhiteSpace(ip) || !IPAddress.TryParse(ip, out IPAddress address))
            {
                return false;
            }

            // Entries may carry spaces around commas, and malformed entries are skipped rather
            // than failing the whole list.
            string[] entries = AllowedIps.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in entries)
            {
                string value = entry.Trim();
                if (value.Length == 0)
                {
                    continue;
                }

                if (value.Contains("/"))
                {
                    if (InRange(value, address))
                    {
                        return true;
                    }
                }
                else if (IPAddress.TryParse(value, out IPAddress single) && single.Equals(address))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Comprueba una dirección contra una red CIDR, p.ej. 192.168.1.0/24.</summary>
        private static bool InRange(string cidr, IPAddress address)
        {
            string[] parts = cidr.Split('/');
            if (parts.Length != 2 || !IPAddress.TryParse(parts[0], out IPAddress network) ||
                !int.TryParse(parts[1], out int prefix))
            {
                return false;
            }

            byte[] a = address.GetAddressBytes();
            byte[] n = network.GetAddressBytes();
            // IPv4 and IPv6 never match each other, since their byte lengths differ, and a prefix
            // outside 0 to the address width rejects the entry.
            if (a.Length != n.Length || prefix < 0 || prefix > a.Length * 8)
            {
                return false;
            }

            int wholeBytes = prefix / 8;
            for (int i = 0; i < wholeBytes; i++)
            {
                if (a[i] != n[i])
                {
                    return false;
                }
            }

            // For a prefix that is not a multiple of 8, only the high bits of the next byte are
            // compared, e.g. /20 compares 2 whole bytes and the top 4 bits of the third.
            int bits = prefix % 8;
            if (bits == 0)
            {
                return true;
            }
            int mask = (0xFF << (8 - bits)) & 0xFF;
            return (a[wholeBytes] & mask) == (n[wholeBytes] & mask);
        }

        public PunchPoint CommitChanges()
        {
            // A token is only generated when none exists, so saving again keeps the one the
            // external application already holds.
            if (string.IsNullOrEmpty(Token))
            {
                Token = NewToken();
            }
            // The creation time is set on the first save only.
            if (CreatedAt == default)
            {
                CreatedAt = BusinessDomain.Now;
            }

            BusinessDomain.DataAccessProvider.AddUpdateHrPunchPoint(this);
            return this;
        }

        public static LazyListModel<PunchPoint> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllHrPunchPoints<PunchPoint>();
        }

        /// <summary>Punto por su token, o null si no existe.</summary>
        public static PunchPoint GetByToken(string token)
        {
            return string.IsNullOrWhiteSpace(token)
                ? null
                : BusinessDomain.DataAccessProvider.GetHrPunchPointByToken<PunchPoint>(token);
        }

        public static DeletePermission RequestDelete(long id)
        {
            return BusinessDomain.DataAccessProvider.CanDeleteHrPunchPoint(id);
        }

        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteHrPunchPoint(id);
        }

        /// <summary>Token aleatorio de 48 caracteres hexadecimales.</summary>
        public static string NewToken()
        {
            // 24 random bytes give 48 hex characters, which fit the 64-character column, and they
            // are lowercased so the stored token is consistent.
            return CryptoCompat.HexUpper(CryptoCompat.RandomBytes(24)).ToLowerInvariant();
        }
    }
}
