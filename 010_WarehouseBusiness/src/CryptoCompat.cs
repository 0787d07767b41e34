using System.Security.Cryptography;
using System.Text;

namespace Warehouse.Business
{
    /// <summary>
    /// Envoltorio único de las primitivas criptográficas: bytes aleatorios
    /// seguros, comparación en tiempo constante y PBKDF2 con SHA-256.
    /// </summary>
    internal static class CryptoCompat
    {
        /// <summary>NO Random: el PIN de servicio sale de esto.</summary>
        public static byte[] RandomBytes(int count) => RandomNumberGenerator.GetBytes(count);

        /// <summary>
        /// Uppercase hex with no separators, two characters per byte.
        /// </summary>
        public static string HexUpper(byte[] data) => Convert.ToHexString(data);

        /// <summary>Comparación en tiempo constante: == sobre arrays corta en
        /// el primer byte distinto y filtra el secreto por tiempo.</summary>
        public static bool FixedTimeEquals(byte[]? left, byte[]? right)
        {
            // Arrays that differ in length, or a null, give false right away; only the length can
            // leak through timing, not the contents.
            if (left is null || right is null || left.Length != right.Length)
            {
                return false;
            }
            return CryptographicOperations.FixedTimeEquals(left, right);
        }

        /// <summary>PBKDF2 con SHA-256.</summary>
        public static byte[] Pbkdf2Sha256(string password, byte[] salt, int iterations, int length)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
                return pbkdf2.GetBytes(length);
        }
    }
}
