using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// The commands the server queues for a terminal that speaks the ADMS push protocol: lines of
    /// tab-separated Name=Value fields, one user or finger each.
    /// </summary>
    public static class ZkAdmsProtocol
    {
        /// <summary>The longest name the terminal keeps.</summary>
        public const int MaxNameLength = 24;

        /// <summary>Whether the terminal takes the template: its format is the fingerprint version the terminal reports.</summary>
        public static bool Accepts(string fingerprintVersion, BiometricTemplate template)
        {
            return template != null && !string.IsNullOrEmpty(template.Data)
                && string.Equals((template.Format ?? string.Empty).Trim(), (fingerprintVersion ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The text as a field value: tabs, line breaks and other control characters, which
        /// separate fields and lines, become spaces; cut to <paramref name="maxLength"/>.
        /// </summary>
        public static string Clean(string text, int maxLength)
        {
            var builder = new StringBuilder();
            foreach (char c in text ?? string.Empty)
                builder.Append(char.IsControl(c) ? ' ' : c);
            string clean = builder.ToString().Trim();
            return clean.Length > maxLength ? clean.Substring(0, maxLength).TrimEnd() : clean;
        }

        /// <summary>A card number the terminal can read: digits only.</summary>
        public static bool IsCard(string card)
        {
            string trimmed = (card ?? string.Empty).Trim();
            return trimmed.Length > 0 && trimmed.All(char.IsDigit);
        }

        public static string UpdateUser(string userId, string name, string card)
        {
            return "DATA UPDATE USERINFO PIN=" + Clean(userId, 64) + "\tName=" + Clean(name, MaxNameLength) + "\tPri=0"
                + "\tCard=" + (IsCard(card) ? card.Trim() : string.Empty);
        }

        public static string UpdateTemplate(BiometricTemplate template)
        {
            string data = Clean(template.Data, int.MaxValue);
            return "DATA UPDATE FINGERTMP PIN=" + Clean(template.DeviceUserId, 64)
                + "\tFID=" + template.Finger.ToString(CultureInfo.InvariantCulture)
                + "\tSize=" + data.Length.ToString(CultureInfo.InvariantCulture) + "\tValid=1\tTMP=" + data;
        }

        public static string DeleteUser(string userId)
        {
            return "DATA DELETE USERINFO PIN=" + Clean(userId, 64);
        }
    }
}
