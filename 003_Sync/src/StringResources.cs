/*
 * Maps integer ids to strings and caches each result in a concurrent dictionary, so repeated
 * lookups skip DecryptString. Helpers read little-endian integers and byte runs from a stream,
 * read an assembly's name and public key token, and expand back-referenced byte data into a buffer
 * of known length.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static partial class StringResources
{
	private sealed class ResourceStreamReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceStreamReader(Stream source)
		{
			stream = source;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			FillBuffer(2);
			// Little-endian: bytes 0x34, 0x12 give 0x1234.
			return (short)(buffer[0] | (buffer[1] << 8));
		}

		public int ReadInt32()
		{
			FillBuffer(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void FillBuffer(int count)
		{
			int num = 0;
			int num2 = 0;
			if (count == 1)
			{
				num2 = stream.ReadByte();
				if (num2 == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)num2;
				return;
			}
			do
			{
				// Loops because Read may return fewer bytes than asked; a stream ending first
				// throws EndOfStreamException.
				num2 = stream.Read(buffer, num, count - num);
				if (num2 == 0)
				{
					ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < count);
		}

		public void Close()
		{
			Stream source = stream;
			// Cleared before closing, so a second Close finds null and does nothing.
			stream = null;
			if (source != null)
			{
				source.Close();
			}
			buffer = null;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int num = 0;
			do
			{
				int num2 = stream.Read(array, num, count);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				count -= num2;
			}
			while (count > 0);
			// A stream that ends early yields a shorter array: asking for 10 bytes with 6 left
			// returns 6.
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}

	private static int keySeed;

	private static ConcurrentDictionary<int, string> cache;

	private static int state;

	private static ResourceStreamReader reader;

	private static int key;

	private static byte[] assemblyToken;

	private static byte[] sharedKey;

	private static ResourceMode mode;

	private static short keyLength;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResources()
	{
		int num;
		int num2 = 243500088;
		num = 1974262899 - num2;
		// Runs before any GetString call, so the cache exists for the first lookup.
		cache = new ConcurrentDictionary<int, string>();
		mode = ResourceMode.Enabled | mode;
		keySeed += -~~-~-~-~(num2 + 1955289649 + num);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		if (cache.TryGetValue(id, out var value))
		{
			return value;
		}
		return DecryptString(id, true);
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		// An empty token becomes null, so callers test one case for an unsigned assembly.
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int num = 0;
		int num2;
		int num3;
		int num4 = 0;
		num2 = 128;
		int num5 = target.Length;
		while (num < num5)
		{
			// Each control byte supplies eight flags, lowest bit first; when the mask reaches 256
			// the next control byte is loaded.
			if ((num2 <<= 1) == 256)
			{
				num2 = 1;
				num4 = source[offset++];
			}
			if ((num4 & num2) != 0)
			{
				// A set flag is a two-byte back-reference: length is the first byte shifted right
				// two plus 3, distance its low 10 bits, so 0x08, 0x05 copies 5 bytes from 5 back;
				// a distance before the start stops decoding.
				int num6 = (source[offset] >> 2) + 3;
				int num7 = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				num3 = num - num7;
				if (num3 < 0)
				{
					break;
				}
				for (; (num6 = num6 - 1) >= 0 && num < num5; target[num++] = target[num3++])
				{
				}
			}
			else
			{
				target[num++] = source[offset++];
			}
		}
	}
}
