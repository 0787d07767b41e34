/*
 * Looks up strings by integer id, reading and decoding them from an embedded resource stream and
 * caching the results. GetString and its aliases check a concurrent cache first and call Decrypt
 * only on a miss. On the first read, Decrypt opens the stream, reads a key header and derives
 * streamKey from tamperSeed, AssemblyFingerprint and an iterator's output. For every id it then
 * seeks to an entry, unmasks the bytes, optionally decompresses them and builds a string. Reader,
 * keys, streamKey and modeFlags are static state set once and reused by every later call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Provides the strings embedded in the assembly resources.
/// </summary>
internal static class ResourceStrings
{
	[Flags]
	private enum ResourceFlags
	{
		None = 0,
		Protected = 16
	}

	/// <summary>
	/// Folded into the first derived key and then reset to zero, so it only affects the key
	/// computed on the first read.
	/// </summary>
	private static int tamperSeed;
	private static ConcurrentDictionary<int, String> cache;
	private static int modeFlags;
	private static BinaryStreamReader reader;
	private static int streamKey;
	private static byte[] publicKeyToken;
	private static byte[] sharedKey;
	private static ResourceFlags flags;
	private static short fixedKeyLength;
	
	/// <summary>
	/// Creates the cache and sets the Protected bit before any GetString call can use them.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int salt;
		int seed = -265328013;
		salt = seed ^ -1428247839;
		cache = new ConcurrentDictionary<int, String>();
		flags = ResourceFlags.Protected | flags;
		tamperSeed += -~-~-~~-~(-256987233 + seed + salt);
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		// A cache hit returns without taking the lock that Decrypt holds.
		if (cache.TryGetValue(id, out var cached))
			return cached;

		// Passing true lets Decrypt intern and cache the result, unless the entry's no-cache bit
		// is set.
		return Decrypt(id, true);
	}

	internal static string Get(int id) => GetString(id);

	internal static string afs(int id) => GetString(id);

	internal static string pu(int id) => GetString(id);

	internal static string GetLocalizedString(int id) => GetString(id);

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decrypt(int id, bool intern)
	{
		int seed = 249198321;
		int mix = seed + 765895892;
		string result = null;
		bool checkCache = false;

		// The loop repeats only when an entry redirects to another id; checkCache skips the cache
		// on the first pass, since GetString has already checked it.
		while (true)
		{
			// A redirected entry is looked up in the cache before it is read again
			if (checkCache && cache.TryGetValue(id, out result))
				return result;
			checkCache = true;

			int key;
			int length;
			int rawLength;
			int modeSnapshot;
			int marker;
			int check;
			byte[] data;
			byte[] entryKey;
			byte[] tokenKey;

			// The reader is shared, so seeking and reading must not interleave between threads.
			lock (cache)
			{
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();

					modeFlags |= 843317174 ^ seed ^ mix;

					var nameBuilder = new StringBuilder();
					int chunk = -1548944593 - seed - mix;
					nameBuilder.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8));
					chunk = -336354900 + seed + mix;
					nameBuilder.Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 8)).Append((char)(byte)chunk).Append((char)(byte)(chunk >> 16));
					chunk = 56;
					nameBuilder.Append((char)(byte)chunk);

					Stream resourceStream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
					reader = new BinaryStreamReader(resourceStream);

					// If the decoded header is nonzero, it is the length of one shared key used
					// for every entry; if zero, a second value sets fixedKeyLength, where -1 means
					// each entry stores its own key length.
					short keyLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~(seed ^ 844850824 ^ mix)));
					if (keyLength == 0)
					{
						fixedKeyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~-~(seed + 765899657 - mix)));
					}
					else
					{
						sharedKey = reader.ReadBytes(keyLength);
					}

					// Null when the assembly has no public key token; this later decides whether
					// the token pass runs.
					publicKeyToken = GetPublicKeyToken(GetAssemblyName(executingAssembly));

					key = tamperSeed;
					key ^= (418505392 ^ seed) + mix;
					tamperSeed = 0;

					long fingerprint = AssemblyFingerprint.ComputeFingerprint();
					key ^= (int)(uint)fingerprint;
					key ^= 1267550064 - seed - mix;
					key ^= seed + 787932471 + mix;

					int accumulator = key ^ (-278202435 - seed ^ mix);
					int step = (seed ^ -844852671) + mix;
					var iterator = new Iterators.TransformedIterator(765895890 + seed - mix) { Input = accumulator };
					ITypedEnumerator<int> enumerator = ((ITypedEnumerable<int>)iterator).GetEnumerator();
					// The finally block disposes the enumerator even if MoveNext or Current
					// throws.
					try
					{
						while (enumerator.MoveNext())
						{
							int value = enumerator.Current();
							accumulator ^= value - step;
							step -= 3 + accumulator >> 8;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}

					key ^= -~~-(-~-~~(-1890728511 ^ seed ^ mix));
					int scramble = accumulator * ((seed ^ -844853735) + mix) % (seed + 793637569 - mix);
					key = scramble + key;

					modeFlags = modeFlags & -497460578 - seed + mix ^ (844841144 ^ seed) - mix;
					streamKey = key;

					if (((int)flags & -~-~-~~-~(-765895907 - seed + mix)) == 0)
					{
						modeFlags = (seed ^ 844870030) - mix;
					}
				}
				else
				{
					key = streamKey;
				}

				// When modeFlags equals this derived value, a fixed three-character string is
				// returned without reading the stream.
				if (modeFlags == -765851930 - seed + mix)
				{
					char[] placeholder = new char[3];
					placeholder[0] = (char)(844852588 ^ seed ^ mix);
					placeholder[1] = '0';
					placeholder[2] = (char)(seed + 765895980 - mix);
					return new string(placeholder);
				}

				// Each id maps directly to a byte offset, which is the id XORed with key and
				// constants.
				int position = id ^ (seed ^ 633430438 ^ mix) ^ key;
				position ^= seed + -156458676 + mix;

				reader.GetStream().Position = position;

				if (sharedKey != null)
				{
					entryKey = sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (fixedKeyLength == -1)
						entryKeyLength = (short)(reader.ReadInt16() ^ (1264290352 - seed ^ mix) ^ position);
					else
						entryKeyLength = fixedKeyLength;

					if (entryKeyLength == 0)
					{
						entryKey = null;
					}
					else
					{
						entryKey = reader.ReadBytes(entryKeyLength);
						for (int i = 0; i != entryKey.Length; i++)
						{
							// Cycles through streamKey's four bytes, low byte first; for example i
							// = 5 gives 5 & 3 = 1, a shift of 8, so byte 1 is used.
							entryKey[i] ^= (byte)(streamKey >> ((i & 3) << 3));
						}
					}
				}

				// One decoded length value is reserved to mark a redirect entry instead of string
				// data.
				length = reader.ReadInt32() ^ position ^ -~~-(-~-~~((-967740676 ^ seed) - mix)) ^ key;

				// The entry refers to another entry
				if (length == seed + -1264292536 + mix)
				{
					byte[] redirect = reader.ReadBytes(4);
					id = -1085166993 - seed - mix ^ key;
					// The four redirect bytes are combined in the order 2, 0, 3, 1 from low to
					// high, then XORed with the negated derived id; the next pass checks the cache
					// for that new id.
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					continue;
				}

				modeSnapshot = modeFlags;
				marker = (seed ^ -850585040) + mix;
				check = modeSnapshot - 12;
				rawLength = length;
				// The unmasked high bits of rawLength carry the single-byte, compressed and
				// no-cache flags, which are tested after the lock is released.
				length &= 1532727989 - seed - mix;
				data = reader.ReadBytes(length);
				tokenKey = publicKeyToken;
			}

			bool singleByte = (rawLength & (1839637716 + seed ^ mix)) != 0;
			bool compressed = (rawLength & -229024980 - seed + mix) != 0;
			bool noCache = (rawLength & (-1302631116 ^ seed) - mix) != 0;

			// Bytes 0, 1 and 2 of the entry key seed the keystream, and byte count is mixed into
			// the starting value of previous.
			byte keyByte = entryKey[1];
			int count = data.Length;
			byte previous = (byte)(11 + count ^ 7 + keyByte);
			uint state = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
			ushort keystream = 0;

			// State advances on every second byte, and its top 16 bits supply two mask bytes, low
			// byte first; each output byte also depends on the previous encrypted byte plus 3.
			for (int i = 0; i < count; i++)
			{
				if ((1 & i) == 0)
				{
					state = state * (uint)(1264373545 - seed ^ mix) + (uint)((seed ^ -847252465) + mix);
					keystream = (ushort)(state >> 16);
				}

				byte mask = (byte)keystream;
				keystream >>= 8;
				byte current = data[i];
				data[i] = (byte)(keyByte ^ current ^ previous + 3 ^ mask);
				previous = current;
			}

			// Runs when having a token matches whether modeSnapshot equals marker; each token byte
			// is rotated left by 3 bits and cycled over the 8-byte token, e.g. 0x81 becomes 0x0C.
			if ((tokenKey != null) != !(modeSnapshot == marker))
			{
				for (int i = 0; i < length; i++)
				{
					byte b = tokenKey[i & 7];
					b = (byte)(b << 3 | b >> 5);
					data[i] = (byte)(data[i] ^ b);
				}
			}

			int textLength;
			byte[] text;
			if (!compressed)
			{
				textLength = length;
				text = data;
			}
			else
			{
				// The first four bytes give the decoded length in byte order 2, 3, 0, 1 from low
				// to high, and the compressed data starts at offset 4.
				textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
				text = new byte[textLength];
				Decompress(data, 4, text);
			}

			if (singleByte && check == marker - 12)
			{
				char[] narrow = new char[textLength];
				for (int i = 0; i < textLength; i++)
				{
					narrow[i] = (char)text[i];
				}
				result = new string(narrow);
			}
			else
			{
				// Otherwise byte pairs are read as little-endian UTF-16 characters.
				char[] wide = new char[textLength / 2];
				int j = 0;
				for (int i = 0; i < textLength; i += 2)
				{
					wide[j++] = (char)(text[i] | text[i + 1] << 8);
				}
				result = new string(wide);
			}

			check += 765896019 + seed - mix + (3 & check) << 5;

			// If the recomputed check does not match, the result is replaced by a number formatted
			// from fallback.
			if (check != marker - 12 + ((1264292523 - seed ^ mix) + (marker - 12 & 3) << 5))
			{
				int fallback = length + id ^ (844435660 ^ seed) - mix ^ check & (1264293305 - seed ^ mix);
				var formatBuilder = new StringBuilder();
				int formatChar = (-844852638 ^ seed) + mix;
				formatBuilder.Append((char)(byte)formatChar);
				result = fallback.ToString(formatBuilder.ToString());
			}

			// The non-short-circuit & evaluates both operands; after a redirect the string is
			// cached under the target id, not the id originally requested.
			if (!noCache & intern)
			{
				result = String.Intern(result);
				cache[id] = result;
			}

			return result;
		}
	}

	/// <summary>
	/// If GetName throws, the name is parsed from FullName instead.
	/// </summary>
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

	private static byte[] GetPublicKeyToken(AssemblyName name)
	{
		byte[] array = name.GetPublicKeyToken();
		
		// An empty token is turned into null, so an unsigned assembly counts as having no token.
		if (array != null && array.Length == 0)
		{
			array = null;
		}
		
		return array;
	}

	/// <summary>
	/// Decodes an LZ-style stream: a flag byte is read every eight items and its bits are tested
	/// from the lowest; the mask starts at 128 so that the first shift gives 256 and forces a read.
	/// </summary>
	private static void Decompress(byte[] source, int readindex, byte[] buffer)
	{
		int written = 0;
		int copyFrom;
		int flagBits = 0;
		int flagMask = 128;
		int total = buffer.Length;

		while (written < total)
		{
			if ((flagMask = flagMask << 1) == 256)
			{
				flagMask = 1;
				flagBits = source[readindex++];
			}

			if ((flagBits & flagMask) != 0)
			{
				// Bytes 0x0C, 0x05 give count (0x0C >> 2) + 3 = 6 and distance 0x0C05 & 1023 = 5;
				// copying byte by byte lets an overlapping run repeat recent output.
				int count = (source[readindex] >> 2) + 3;
				int distance = (source[readindex] << 8 | source[readindex + 1]) & 1023;
				readindex += 2;

				copyFrom = written - distance;
				// A distance larger than the bytes written so far stops decoding, leaving the rest
				// of buffer zero.
				if (copyFrom < 0)
					return;

				while ((count = count - 1) >= 0 && written < total)
				{
					buffer[written++] = buffer[copyFrom++];
				}
			}
			else
			{
				buffer[written++] = source[readindex++];
			}
		}
	}

	/// <summary>
	/// Reads little-endian integers through a four-byte scratch buffer over the resource stream.
	/// </summary>
	private sealed class BinaryStreamReader
	{
		public BinaryStreamReader(System.IO.Stream astream)
		{
			stream = astream;
			buffer = new byte[4];
		}
		
		public System.IO.Stream GetStream()
		{
			return stream;
		}
		
		public short ReadInt16()
		{
			Fill(2);
			return (short)(buffer[0] | buffer[1] << 8);
		}
		
		public Int32 ReadInt32()
		{
			Fill(4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		private static void ThrowEndOfStream()
		{
			throw new System.IO.EndOfStreamException();
		}
		
		/// <summary>
		/// Loops until count bytes are read and throws EndOfStreamException on a zero-byte read; a
		/// single byte uses ReadByte.
		/// </summary>
		private void Fill(Int32 count)
		{
			int offset = 0;
			int bytesRead = 0;
			if (count == 1)
			{
				bytesRead = stream.ReadByte();
				if (bytesRead == -1)
				{
					ThrowEndOfStream();
				}

				buffer[0] = (byte)bytesRead;

				return;
			}

			do
			{
				bytesRead = stream.Read(buffer, offset, count - offset);
				if (bytesRead == 0)
				{
					ThrowEndOfStream();
				}

				offset += bytesRead;

			} while (offset < count);
		}
		
		public void Close()
		{
			var current = stream;
			stream = null;

			if (current != null)
			{
				current.Close();
			}

			buffer = null;
		}
		
		/// <summary>
		/// Unlike Fill, returns a shorter array instead of throwing when the stream ends early.
		/// </summary>
		public byte[] ReadBytes(Int32 count)
		{
			if (count < 0)
			{
				throw new System.ArgumentOutOfRangeException();
			}

			var bufferize = new byte[count];

			int offset = 0;

			do
			{
				int bytesRead = stream.Read(bufferize, offset, count);

				if (bytesRead == 0)
				{
					break;
				}

				offset += bytesRead;
				count -= bytesRead;

			} while (count > 0);

			if (offset != bufferize.Length)
			{
				var copy = new byte[offset];
				System.Buffer.BlockCopy(bufferize, 0, copy, 0, offset);
				bufferize = copy;
			}
			
			return bufferize;
		}

		private System.IO.Stream stream;
		private byte[] buffer;
	}
}
