/*
 * Static helpers that convert hex text both ways, format serial numbers, compare and reverse byte
 * arrays, and marshal raw bytes into a struct. Hex output maps each nibble through the same
 * ResourceStrings lookup string that Tlv uses. StringToHex throws on an odd digit count, while
 * StringToHexMom mixes quoted ASCII with hex.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Warehouse.Payments.Processors.Sybedor;

namespace Warehouse.Payments.Processors.Sybedor
{
	public class Utils
	{
		public static string HexToString(byte[] data)
		{
			if (data == null)
				return string.Empty;

			return HexToString(data, 0, data.Length);
		}

		public static string HexToString(byte[] data, int offset, int length)
		{
			return HexToString(data, offset, length, null);
		}

		/// <summary>
		/// A delimiter goes between bytes only, never after the last; an offset plus length past
		/// the array end throws IndexOutOfRangeException.
		/// </summary>
		public static string HexToString(byte[] data, int offset, int length, string delimiter)
		{
			string hex = ResourceStrings.GetLocalizedString(1533554659);
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				builder.Append(hex[(data[offset + i] >> 4) & 0x0F]);
				builder.Append(hex[data[offset + i] & 0x0F]);
				if ((i < length - 1) && !string.IsNullOrEmpty(delimiter))
					builder.Append(delimiter);
			}

			return builder.ToString();
		}

		public static byte[] StringToHex(string str)
		{
			// remove prefix
			str = str.Replace(ResourceStrings.GetLocalizedString(1533574974), string.Empty);
			// remove spaces and make all char's lower
			str = str.Replace(ResourceStrings.GetLocalizedString(1533561907), string.Empty).ToLower();

			// The digit count must be even. Characters are not checked: anything at or above 'a'
			// is read as a letter digit and anything else as a decimal digit, so "1f" gives 0x1F.
			if ((str.Length & 0x01) > 0)
				throw new Exception(ResourceStrings.GetLocalizedString(1533554467));

			byte[] bytes = new byte[str.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				char c = str[i * 2];
				if (c >= 'a')
					bytes[i] = (byte)((c - 'a' + 10) << 4);
				else
					bytes[i] = (byte)((c - '0') << 4);

				c = str[i * 2 + 1];
				if (c >= 'a')
					bytes[i] |= (byte)(c - 'a' + 10);
				else
					bytes[i] |= (byte)(c - '0');
			}

			return bytes;
		}

		/// <summary>
		/// Quotes toggle ASCII mode, which copies each character's low byte. Outside quotes, hex
		/// digits of either case pair up, other characters are ignored and a semicolon ends
		/// parsing, so 01"AB"0; gives 01 41 42 and drops the lone 0.
		/// </summary>
		public static byte[] StringToHexMom(string str)
		{
			char c;
			byte currentByte = 0;
			int count = 0;
			var bytes = new List<byte>();
			bool isAscii = false;
			for (int i = 0; i < str.Length; i++)
			{
				c = str[i];
				if (c == '"')
				{
					isAscii = !isAscii;
				}
				else if (isAscii)
				{
					bytes.Add((byte)c);
				}
				else
				{
					if (c == 0x3B)
						break;

					if ((c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || (c >= '0' && c <= '9'))
					{
						currentByte <<= 4;
						if (c >= 'a' && c <= 'f')
							currentByte |= (byte)(c - 'a' + 10);

						if (c >= 'A' && c <= 'F')
							currentByte |= (byte)(c - 'A' + 10);

						if (c >= '0' && c <= '9')
							currentByte |= (byte)(c - '0');

						count++;
						if (count >= 2)
						{
							bytes.Add(currentByte);
							currentByte = 0;
							count = 0;
						}
					}
				}
			}

			return bytes.ToArray();
		}

		/// <summary>
		/// Splits format on '-' and replaces the year, full-year and month tokens, plus a serial
		/// placeholder that starts and ends with a marker; other pieces pass unchanged. Separators
		/// are dropped, except around the serial when dashes is set, and any exception returns
		/// null.
		/// </summary>
		public static string GenerateSerial(string format, int serial, int year, int month, bool dashes)
		{
			try
			{
				string[] splits = format.Split('-');
				if (splits.Length == 0)
					return null;

				var sb = new StringBuilder();
				foreach (string s in splits)
				{
					if (s.Equals(ResourceStrings.GetLocalizedString(1533554446)))
						sb.Append((year % 100).ToString(ResourceStrings.GetLocalizedString(1533552941)));
					else if (s.Equals(ResourceStrings.GetLocalizedString(1533554439)))
						sb.Append((year).ToString(ResourceStrings.GetLocalizedString(1533554458)));
					else if (s.Equals(ResourceStrings.GetLocalizedString(1533554451)))
						sb.Append((month).ToString(ResourceStrings.GetLocalizedString(1533552941)));
					else if (s.StartsWith(ResourceStrings.GetLocalizedString(1533573368)) && s.EndsWith(ResourceStrings.GetLocalizedString(1533573368)))
					{
						if (dashes)
							sb.Append('-');
						string str = serial.ToString();
						// The serial fills exactly the placeholder's width: 12345 in a
						// four-character placeholder keeps 2345, and 7 becomes 0007.
						if (str.Length > s.Length)
							str = str.Substring(str.Length - s.Length);
						for (int i = 0; i < s.Length - str.Length; i++)
							sb.Append('0');
						sb.Append(str);
						if (dashes)
							sb.Append('-');
					}
					else
						sb.Append(s);
				}

				return sb.ToString();
			}
			catch { }

			return null;
		}

		public static bool ArraysEqual(byte[] ar1, int ar1offset, byte[] ar2, int ar2offset, int length)
		{
			if ((ar1 == null) && (ar2 == null))
				return true;

			if (((ar1 == null) && (ar2 != null)) || ((ar1 != null) && (ar2 == null)))
				return false;

			// A range past either array's end returns false instead of throwing, and two null
			// arrays compare equal.
			if ((ar1.Length < ar1offset + length) || (ar2.Length < ar2offset + length))
				return false;

			for (int i = 0; i < length; i++)
				if (ar1[ar1offset + i] != ar2[ar2offset + i])
					return false;

			return true;
		}

		public static bool ArraysEqual(byte[] ar1, byte[] ar2)
		{
			if ((ar1 == null) && (ar2 == null))
				return true;

			if (((ar1 == null) && (ar2 != null)) || ((ar1 != null) && (ar2 == null)))
				return false;

			if (ar1.Length != ar2.Length)
				return false;

			for (int i = 0; i < ar1.Length; i++)
				if (ar1[i] != ar2[i])
					return false;

			return true;
		}

		/// <summary>
		/// Returns a new reversed copy, so {1, 2, 3} gives {3, 2, 1}, and leaves the input
		/// untouched.
		/// </summary>
		public static byte[] Swap(byte[] data)
		{
			byte[] res = new byte[data.Length];

			for (int i = 0; i < data.Length; i++)
				res[i] = data[data.Length - i - 1];

			return res;
		}

		public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
		{
			// Pinning keeps the array in place while PtrToStructure reads it, and the finally
			// block frees the handle even if marshaling throws. bytes must hold at least the
			// marshaled size of T.
			GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			T stuff;
			try
			{
				stuff = (T)Marshal.PtrToStructure(
					handle.AddrOfPinnedObject(),
					typeof(T));
			}
			finally
			{
				handle.Free();
			}
			return stuff;
		}
	}
}
