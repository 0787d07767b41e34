using System.Security.Cryptography;
using System.IO.Compression;
using System.Text;

namespace Warehouse.Business
{
	/// <summary>
	/// Keeps secrets such as a service's password out of plain sight in the stored settings:
	/// AES with the program's key and a random IV that goes in front of the text.
	/// </summary>
	public static class Encryption
	{
		private static readonly byte [] key = SHA256.Create ().ComputeHash (Encoding.UTF8.GetBytes ("Warehouse.Business.Encryption"));

		/// <summary>The bytes passed through <paramref name="transform"/> (an encryptor of a cipher).</summary>
		public static byte [] EncryptArray (byte [] data, ICryptoTransform transform)
		{
			using (var output = new MemoryStream ()) {
				using (var crypto = new CryptoStream (output, transform, CryptoStreamMode.Write))
					crypto.Write (data, 0, data.Length);
				return output.ToArray ();
			}
		}

		/// <summary>
		/// The bytes passed through <paramref name="transform"/> (a decryptor of a cipher), unpacked
		/// from gzip when <paramref name="compressed"/>.
		/// </summary>
		public static byte [] DecryptArray (byte [] data, ICryptoTransform transform, bool compressed)
		{
			byte [] plain = EncryptArray (data, transform);
			if (!compressed)
				return plain;
			using (var output = new MemoryStream ()) {
				using (var gzip = new GZipStream (new MemoryStream (plain), CompressionMode.Decompress))
					gzip.CopyTo (output);
				return output.ToArray ();
			}
		}

		public static string EncryptToBase64 (string text)
		{
			using (Aes aes = Aes.Create ()) {
				aes.Key = key;
				aes.GenerateIV ();
				byte [] plain = Encoding.UTF8.GetBytes (text);
				using (ICryptoTransform encryptor = aes.CreateEncryptor ()) {
					byte [] cipher = encryptor.TransformFinalBlock (plain, 0, plain.Length);
					return Convert.ToBase64String (aes.IV.Concat (cipher).ToArray ());
				}
			}
		}

		/// <summary>The text EncryptToBase64 was given; throws when the value is not one of its results.</summary>
		public static string DecryptFromBase64 (string value)
		{
			byte [] data = Convert.FromBase64String (value);
			using (Aes aes = Aes.Create ()) {
				aes.Key = key;
				aes.IV = data.Take (16).ToArray ();
				using (ICryptoTransform decryptor = aes.CreateDecryptor ())
					return Encoding.UTF8.GetString (decryptor.TransformFinalBlock (data, 16, data.Length - 16));
			}
		}
	}
}
