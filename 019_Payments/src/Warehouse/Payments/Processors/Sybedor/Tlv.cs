/*
 * Builds, parses and serializes BER-TLV style items, each a tag packed big-endian into a ulong of
 * up to four bytes plus a raw byte value. Factories turn hex, ASCII, integers and packed BCD into
 * values. DecodeTags walks a buffer into a flat list without descending into constructed values,
 * EncodeTag writes items back, and DecodeTagsFromXml turns an XML description straight into
 * encoded bytes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace Warehouse.Payments.Processors.Sybedor
{
	public class Tlv
	{
		/// <summary>
		/// Tag bytes sit in the low bytes in wire order; for example, bytes 9F 02 give 0x9F02.
		/// </summary>
		private ulong _tag;
		private byte[] _data;

		public Tlv() { }

		public Tlv(ulong tag, byte[] data)
		{
			this._tag = tag;
			this._data = data;
		}

		public ulong Tag
		{
			get { return _tag; }
		}

		public byte[] Bytes
		{
			get { return _data; }
		}

		/// <summary>
		/// Reads _data as a big-endian number; for example, {0x01, 0x02} gives 258. Beyond eight
		/// bytes, the leading bytes shift out.
		/// </summary>
		public ulong IntValue
		{
			get
			{
				ulong i = 0;

				foreach (byte b in _data)
				{
					i <<= 8;
					i |= b;
				}

				return i;
			}
		}

		public string StringValue
		{
			get
			{
				return Encoding.ASCII.GetString(_data);
			}
		}

		/// <summary>
		/// Tests bit 0x20 of the most significant non-zero tag byte; for example, 0x70 is
		/// constructed and 0x9F02 is not, since 0x9F lacks that bit.
		/// </summary>
		public bool IsConstructed
		{
			get
			{
				if ((_tag & 0xFF000000) != 0)
					return (_tag & 0x20000000) != 0;
				if ((_tag & 0x00FF0000) != 0)
					return (_tag & 0x00200000) != 0;
				if ((_tag & 0x0000FF00) != 0)
					return (_tag & 0x00002000) != 0;

				return (_tag & 0x00000020) != 0;
			}
		}

		public string HexStringValue
		{
			get
			{
				return HexToString(_data);
			}
		}

		public string StringValueWithEncoding(int encoding)
		{
			Encoding e = Encoding.GetEncoding(encoding);
			return e.GetString(_data);
		}

		private string HexToString(byte[] data)
		{
			if (data == null)
				return string.Empty;

			string hex = ResourceStrings.GetLocalizedString(1533554659);
			StringBuilder builder = new StringBuilder();
			foreach (byte by in data)
			{
				builder.Append(hex[(by & 0xF0) >> 4]);
				builder.Append(hex[by & 0x0F]);
			}

			return builder.ToString();
		}

		public override string ToString()
		{
			if (_tag == 0xD1 || _tag == 0xD2 || _tag == 0xD3 || _tag == 0xD4 ||
				_tag == 0x56 || _tag == 0xDF812A || _tag == 0xDF812B)
			{
				return string.Format(ResourceStrings.GetLocalizedString(1533554634), _tag, Encoding.ASCII.GetString(_data));
			}
			return string.Format(ResourceStrings.GetLocalizedString(1533554634), _tag, HexToString(_data));
		}

		/// <summary>
		/// The data is cloned, so later changes to the caller's array don't reach the Tlv; null
		/// data stays null and encodes with zero length.
		/// </summary>
		public static Tlv TlvWithData(uint tag, byte[] data)
		{
			Tlv tlv = new Tlv
			{
				_tag = tag
			};

			if (data != null)
				tlv._data = (byte[])data.Clone();

			return tlv;
		}

		/// <summary>
		/// Parses pairs of hex digits after lowercasing; for example, "0A 1b" gives 0x0A, 0x1B. A
		/// non-hex character discards a half-built byte, and an odd final digit is dropped.
		/// </summary>
		public static byte[] StringToHex(string str)
		{
			str = str.Trim().ToLower();
			byte currentByte = 0;
			int count = 0;
			var bytes = new List<byte>();
			for (int i = 0; i < str.Length; i++)
			{
				currentByte <<= 4;
				var ch = str[i];
				if ((ch < '0') || ((ch > '9') && (ch < 'a') || (ch > 'f')))
				{
					currentByte = 0;
					count = 0;
				}
				else
				{
					if ((ch >= '0') && (ch <= '9'))
						currentByte |= (byte)(ch - '0');
					else
						currentByte |= (byte)((ch - 'a' + (byte)10));

					count++;

					if (count == 2)
					{
						bytes.Add(currentByte);
						currentByte = 0;
						count = 0;
					}
				}
			}

			return bytes.ToArray();
		}

		public static Tlv TlvWithHexString(uint tag, string value)
		{
			byte[] data = StringToHex(value);
			return TlvWithData(tag, data);
		}

		public static Tlv TlvWithString(uint tag, string value)
		{
			return TlvWithData(tag, Encoding.ASCII.GetBytes(value));
		}

		/// <summary>
		/// Fills from the last byte backwards; for example, 0x1234 in three bytes gives 00 12 34.
		/// Bytes above nBytes are dropped, and a negative int sign-extends, so -1 in two bytes
		/// gives FF FF.
		/// </summary>
		public static Tlv TlvWithInt(uint tag, ulong value, int nBytes)
		{
			byte[] data = new byte[nBytes];
			int i = 0;
			while (i < nBytes)
			{
				data[nBytes - i - 1] = (byte)value;
				i++;
				value >>= 8;
			}

			return TlvWithData(tag, data);
		}

		public static Tlv TlvWithInt(uint tag, int value, int nBytes)
		{
			return TlvWithInt(tag, (ulong)value, nBytes);
		}

		/// <summary>
		/// Packs two decimal digits per byte from the right, with the tens digit in the high
		/// nibble; for example, 1234 in three bytes gives 00 12 34. Digits beyond twice nBytes are
		/// lost.
		/// </summary>
		private static byte[] GetBcdBytes(ulong value, int nBytes)
		{
			byte[] data = new byte[nBytes];
			for (int i = 0; i < nBytes; i++)
			{
				data[nBytes - i - 1] = (byte)(value % 10);
				value /= 10;
				data[nBytes - i - 1] |= (byte)((value % 10) << 4);
				value /= 10;
			}

			return data;
		}

		public static Tlv TlvWithBcd(uint tag, string value, int nBytes)
		{
			// Null or empty text gives a Tlv with null data, while non-digit text makes
			// ulong.Parse throw.
			if (String.IsNullOrEmpty(value))
				return TlvWithData(tag, null);
			else
				return TlvWithData(tag, GetBcdBytes(ulong.Parse(value), nBytes));
		}

		public static Tlv TlvWithBcd(uint tag, ulong value, int nBytes)
		{
			return TlvWithData(tag, GetBcdBytes(value, nBytes));
		}

		public static Tlv TlvWithBcd(uint tag, int value, int nBytes)
		{
			return TlvWithData(tag, GetBcdBytes((ulong)value, nBytes));
		}

		/// <summary>
		/// Matches the full packed tag at top level only, and returns null rather than an empty
		/// array when nothing matches.
		/// </summary>
		public static Tlv[] FindTag(uint tag, Tlv[] tags)
		{
			List<Tlv> al = new List<Tlv>();
			foreach (Tlv t in tags)
			{
				if (t._tag == tag)
					al.Add(t);
			}

			if (al.Count <= 0)
				return null;

			return al.ToArray();
		}

		public static Tlv FindFirstTag(uint tag, Tlv[] tags)
		{
			return FindTag(tag, tags)?[0];
		}

		public static Tlv FindLastTag(uint tag, Tlv[] tags)
		{
			Tlv[] t = FindTag(tag, tags);
			if (t == null)
				return null;

			return t[t.Length - 1];
		}

		public static Tlv[] DecodeTags(byte[] data)
		{
			// An empty or null buffer yields an empty array here, while the three-argument
			// overload returns null for it.
			if ((data == null) || (data.Length == 0))
				return Array.Empty<Tlv>();

			return DecodeTags(data, 0, data.Length);
		}

		public static Tlv[] DecodeTags(byte[] data, int offset, int length)
		{
			if ((data == null) || (data.Length == 0))
				return null;

			try
			{
				List<Tlv> tags = new List<Tlv>();

				int i = offset;
				while (i < length)
				{
					byte b = data[i++];

					if (b == 0)
						continue;

					Tlv tag = new Tlv { _tag = b };

					// Five low bits all set, or the 0xCF byte, start a multi-byte tag. Further
					// bytes follow while the previous one has bit 0x80, up to four in total, and
					// 0xDFDC always stops at two.
					if (((tag._tag & 0x1F) == 0x1F) || (tag._tag == 0xCF))
					{
						tag._tag <<= 8;
						tag._tag |= data[i++];

						if ((tag._tag != 0xDFDC) && ((data[i - 1] & 0x80) > 0))
						{
							tag._tag <<= 8;
							tag._tag |= data[i++];

							if ((data[i - 1] & 0x80) > 0)
							{
								tag._tag <<= 8;
								tag._tag |= data[i++];
							}
						}
					}
					else if ((tag._tag == 0xE0) && (data[i] == 0x30))
					{
						// A byte 0xE0 followed by 0x30 is read as tag 0xE3, consuming both bytes.
						tag._tag = 0xE3;
						i++;
					}

					int len = 0;
					// Bit 0x80 set means the low seven bits count the big-endian length bytes that
					// follow; for example, 82 01 00 gives 256. Otherwise the byte itself is the
					// length, 0 to 127.
					if ((data[i] & 0x80) != 0)
					{
						int lengthBytes = data[i++] & 0x7F;
						for (int j = 0; j < lengthBytes; j++)
						{
							len <<= 8;
							len |= data[i];
							i++;
						}
					}
					else
						len = data[i++] & 0x7F;

					// A length above 4096 abandons the whole buffer and returns null, not the
					// items parsed so far.
					if (len > 4096)
						return null;

					tag._data = new byte[len];
					Array.Copy(data, i, tag._data, 0, len);

					tags.Add(tag);

					i += len;
				}

				return tags.ToArray();
			}
			catch { }
			// Reached when parsing throws, for example when a truncated buffer is read past its
			// end, so malformed input yields null.
			return null;
		}

		public static byte[] GetTagBytes(ulong tag)
		{
			List<byte> bytes = new List<byte>();
			if ((tag & 0xFF000000) != 0)
				bytes.Add((byte)(tag >> 24));

			if ((tag & 0x00FF0000) != 0)
				bytes.Add((byte)(tag >> 16));

			if ((tag & 0x0000FF00) != 0)
				bytes.Add((byte)(tag >> 8));

			bytes.Add((byte)tag);

			return bytes.ToArray();
		}

		public static byte[] EncodeTag(Tlv tag)
		{
			List<byte> bytes = new List<byte>();

			// Tag 0xC8 is rewritten to 0xE012 on the passed object itself, so the caller's Tlv
			// changes too.
			if (tag._tag == 0xC8)
				tag._tag = 0xE012;

			if ((tag._tag & 0xFF000000) != 0)
				bytes.Add((byte)(tag._tag >> 24));

			if ((tag._tag & 0x00FF0000) != 0)
				bytes.Add((byte)(tag._tag >> 16));

			if ((tag._tag & 0x0000FF00) != 0)
				bytes.Add((byte)(tag._tag >> 8));

			bytes.Add((byte)tag._tag);

			int len = (tag._data?.Length ?? 0);

			// Lengths up to 127 take one byte; longer ones take 0x82 and two bytes, so 300 gives
			// 82 01 2C.
			if (len > 0x7F)
			{
				bytes.Add(0x82);
				bytes.Add((byte)(len >> 8));
			}

			bytes.Add((byte)len);
			if (len > 0)
				bytes.AddRange(tag._data);

			return bytes.ToArray();
		}

		public static byte[] EncodeTags(Tlv[] tags)
		{
			List<byte> al = new List<byte>();
			foreach (Tlv t in tags)
			{
				if (t == null)
					continue;
				al.AddRange(EncodeTag(t));
			}

			return al.ToArray();
		}

		public static byte[] MakeTagList(Tlv[] tags)
		{
			List<byte> bytes = new List<byte>();

			foreach (Tlv tag in tags)
			{
				if ((tag._tag & 0xFF000000) != 0)
					bytes.Add((byte)(tag._tag >> 24));

				if ((tag._tag & 0x00FF0000) != 0)
					bytes.Add((byte)(tag._tag >> 16));

				if ((tag._tag & 0x0000FF00) != 0)
					bytes.Add((byte)(tag._tag >> 8));

				bytes.Add((byte)tag._tag);
			}

			return bytes.ToArray();
		}

		public static byte[] MakeTagList(ulong[] tags)
		{
			List<byte> bytes = new List<byte>();

			foreach (ulong tag in tags)
			{
				if ((tag & 0xFF000000) != 0)
					bytes.Add((byte)(tag >> 24));

				if ((tag & 0x00FF0000) != 0)
					bytes.Add((byte)(tag >> 16));

				if ((tag & 0x0000FF00) != 0)
					bytes.Add((byte)(tag >> 8));

				bytes.Add((byte)tag);
			}

			return bytes.ToArray();
		}

		private static bool XmlHasChild(XmlNode node)
		{
			foreach (XmlNode n in node.ChildNodes)
			{
				if (n.Name.Equals(ResourceStrings.GetLocalizedString(1533554651), StringComparison.InvariantCultureIgnoreCase))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Turns one XML item into encoded bytes. An item with item children encodes them
		/// recursively and wraps the result as its value, while a leaf takes its value from its
		/// inner text.
		/// </summary>
		private static byte[] DecodeTagFromXmlNode(XmlNode node)
		{
			List<byte> bytes = new List<byte>();

			if (XmlHasChild(node))
			{
				List<byte> childBytes = new List<byte>();

				foreach (XmlNode n in node.ChildNodes)
				{
					if (n.Name.Equals(ResourceStrings.GetLocalizedString(1533554651), StringComparison.InvariantCultureIgnoreCase))
						childBytes.AddRange(DecodeTagFromXmlNode(n));
				}

				Tlv tag = new Tlv
				{
					_tag = Convert.ToUInt64(node.Attributes[ResourceStrings.GetLocalizedString(1533554605)].Value, 16),
					_data = childBytes.ToArray()
				};

				bytes.AddRange(EncodeTag(tag));
			}
			else
			{
				Tlv tag = new Tlv
				{
					_tag = Convert.ToUInt64(node.Attributes[ResourceStrings.GetLocalizedString(1533554605)].Value, 16)
				};

				// The lowercased encoding attribute picks the hex or ASCII branch, and its absence
				// means the hex branch. Any other value leaves the data null, so the tag encodes
				// with zero length.
				string encoding = ResourceStrings.GetLocalizedString(1533554598);
				if (node.Attributes[ResourceStrings.GetLocalizedString(1533554616)] != null)
					encoding = node.Attributes[ResourceStrings.GetLocalizedString(1533554616)].Value.ToLower();

				if (encoding.Equals(ResourceStrings.GetLocalizedString(1533554598)))
					tag._data = StringToHex(node.InnerText);

				if (encoding.Equals(ResourceStrings.GetLocalizedString(1533554611)))
					tag._data = Encoding.ASCII.GetBytes(node.InnerText);

				bytes.AddRange(EncodeTag(tag));
			}

			return bytes.ToArray();
		}

		public static byte[] DecodeTagsFromXml(string xmlFile)
		{
			List<byte> al = new List<byte>();

			XmlDocument doc = new XmlDocument();
			// A null XmlResolver stops the document from resolving external resources such as
			// DTDs.
			doc.XmlResolver = null;
			doc.Load(xmlFile);

			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
			{
				if (n.Name.Equals(ResourceStrings.GetLocalizedString(1533554651), StringComparison.InvariantCultureIgnoreCase))
					al.AddRange(DecodeTagFromXmlNode(n));
			}

			return al.ToArray();
		}
	}
}
