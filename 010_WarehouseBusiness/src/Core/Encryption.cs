using System.Security.Cryptography;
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

		public static byte [] EncryptArray (byte [] data, ICryptoTransform encryptor)
		{
			using (encryptor)
				return encryptor.TransformFinalBlock (data, 0, data.Length);
		}

		/// <summary>The decrypted data; when it can't be decrypted, null, or the error when throwOnError.</summary>
		public static byte [] DecryptArray (byte [] data, ICryptoTransform decryptor, bool throwOnError)
		{
			try {
				using (decryptor)
					return decryptor.TransformFinalBlock (data, 0, data.Length);
			} catch (CryptographicException) when (!throwOnError) {
				return null;
			}
		}
	}
}
