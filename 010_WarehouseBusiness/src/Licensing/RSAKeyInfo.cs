using System;

namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// A public key that licence files are signed with: the payload format version (1 XML, 2 JSON),
	/// the signature length in bytes, the key size in bits, the key as RSAKeyValue XML and the last
	/// issue date the key signs (null: no limit).
	/// </summary>
	public sealed class RSAKeyInfo
	{
		public int Version { get; }

		public int SignLength { get; }

		public int KeySize { get; }

		public string XmlKey { get; }

		public DateTime? ExpirationDate { get; }

		public RSAKeyInfo (int version, int signLength, int keySize, string xmlKey, DateTime? expirationDate)
		{
			Version = version;
			SignLength = signLength;
			KeySize = keySize;
			XmlKey = xmlKey;
			ExpirationDate = expirationDate;
		}
	}
}
