using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Warehouse.Business.Entities;

namespace Warehouse.Business
{
    /// <summary>
    /// PIN temporal de soporte: HMAC-SHA256(secreto, marca de hora) reducido
    /// a 8 dígitos, con la marca en formato "dd.MM.yyyy HH" (cambia cada hora).
    /// El secreto se genera la primera vez que se pide y se guarda en la
    /// configuración.
    /// </summary>
    public static class ServiceAuth
    {
        private const string ConfigCategory = "serviceauth";
        private const string ConfigProfile = "secret";
        private const int SecretBytes = 32;
        private const int CodeDigits = 8;

        public static byte[] GetOrCreateSecret()
        {
            var stored = CustomConfig.Get(ConfigCategory, ConfigProfile, string.Empty, string.Empty, 1L, false);
            // Only a stored value of exactly 32 bytes is reused; a missing or wrong-length value
            // makes a new secret.
            if (stored.Count > 0 && stored[0].Data is { Length: SecretBytes })
            {
                return stored[0].Data!;
            }
            var secret = CryptoCompat.RandomBytes(SecretBytes);
            var config = new CustomConfig
            {
                Category = ConfigCategory,
                Profile = ConfigProfile,
                Key = string.Empty,
                SubKey = string.Empty,
                Format = "bin",
                UserId = 1L,
                Data = secret
            };
            // Once the new secret is saved, every later call gets the same secret back, so codes
            // stay stable within the hour.
            config.CommitChanges();
            return secret;
        }

        public static string CodeFor(byte[] secret, DateTime moment)
        {
            if (secret is null || secret.Length == 0)
            {
                return string.Empty;
            }
            // The hour stamp follows the current culture's calendar, so two machines agree only
            // with the same clock hour and culture.
            var message = Encoding.ASCII.GetBytes(moment.ToString("dd.MM.yyyy HH"));
            using var hmac = new HMACSHA256(secret);
            var hash = hmac.ComputeHash(message);
            // XX-XX-XX-... → solo los dígitos decimales, como mucho 8
            var digits = new string(BitConverter.ToString(hash).Where(char.IsDigit).ToArray());
            return digits.Length >= CodeDigits ? digits[..CodeDigits] : digits;
        }

        public static string CurrentCode()
        {
            var secret = GetOrCreateSecret();
            var now = BusinessDomain.Now;
            return CodeFor(secret, now);
        }

        /// <summary>Compara lo recibido con el código de la hora actual.</summary>
        public static bool Verify(string? password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            // Only the current hour is accepted; a code read just before the hour turns fails just
            // after.
            var expected = CodeFor(GetOrCreateSecret(), BusinessDomain.Now);
            if (string.IsNullOrEmpty(expected))
            {
                return false;
            }
            // Both sides are ASCII, so a different length fails before the constant-time compare.
            return CryptoCompat.FixedTimeEquals(
                Encoding.ASCII.GetBytes(password),
                Encoding.ASCII.GetBytes(expected));
        }
    }
}
