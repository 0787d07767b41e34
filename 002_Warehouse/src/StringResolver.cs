using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Resolves integer keys to strings stored in an embedded resource and caches each result.
/// Instances are never created; all state is static and shared by every thread.
/// </summary>
static class StringResolver
{
    // A cache for the strings already resolved from the resource
    private static ConcurrentDictionary<int, string> stringCache;
    private static int seed;
    private static int state;
    private static BinaryStreamReader reader;
    private static int streamKey;
    private static byte[] publicKeyToken;
    private static byte[] sharedHeader;
    private static ResolverOptions options;
    private static short sharedHeaderLength;

    /// <summary>
    /// Runs once, before the first Lookup. It creates the cache that Lookup reads without a lock
    /// and sets the options flag that Resolve tests on first use.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        int offset;
        int baseValue = 1139964709;
        offset = baseValue - 1184705885;
        stringCache = new ConcurrentDictionary<int, string>();
        options = ResolverOptions.Enabled | options;
        seed += -~-~~-~-~-~((1304151055 ^ baseValue) - offset);
    }

    /// <summary>
    /// A cache hit returns without taking the lock. On a miss, Resolve reads the entry and asks for
    /// the result to be cached.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int key)
    {
        String value;

        // Two threads can miss at the same time and both resolve the key. This is harmless because
        // they produce the same string.
        if (stringCache.TryGetValue(key, out value))
            return value;
        else
            return Resolve(key, true);
    }

    internal static string GetString(int key) => Lookup(key);

    internal static string ResolveString(int key) => Lookup(key);

    internal static string GetResource(int key) => Lookup(key);

    /// <summary>
    /// Reads and decodes one entry. It loops while entries redirect to other keys. The stream is
    /// read only under the cache lock, because the reader and its position are shared.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Resolve(int key, bool cacheResult)
    {
        int saltA = 713102962;
        int saltB = 811615441 + saltA;
        string result;
        int stringKey;
        int length;
        int rawFlags;
        int currentState;
        int expectedState;
        int check;
        byte[] data;
        byte[] header;
        byte[] token;

        while (true)
        {
            // The lock covers both the one-time setup and every seek and read. Another thread
            // could move the position between the seek and the reads.
            lock (stringCache)
            {
                // Runs once per process: it opens the resource, reads the header mode and derives
                // the key that every later entry offset depends on.
                if (reader == null)
                {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    state |= (saltA ^ -1883889331) + saltB;

                    // Build the name of the resource holding the strings
                    StringBuilder name = new StringBuilder();
                    int part = 1546787212 - saltA ^ saltB;
                    name.Append((char)(byte)part).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8));
                    part = (-166463163 ^ saltA) + saltB;
                    name.Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 8)).Append((char)(byte)part).Append((char)(byte)(part >> 16));
                    part = -567601992 + saltA ^ saltB;
                    name.Append((char)(byte)(part >> 24)).Append((char)(byte)part).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8));
                    part = -2057124354 - saltA - saltB;
                    name.Append((char)(byte)part).Append((char)(byte)(part >> 8));
                    reader = new BinaryStreamReader(executing.GetManifestResourceStream(name.ToString()));

                    // A header length of zero means there is no shared header. The next value is
                    // then either a fixed per-entry header size or -1, meaning each entry stores
                    // its own size.
                    short headerLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~-~~-~(-1885365840 ^ saltA ^ saltB)));
                    if (headerLength == 0)
                    {
                        sharedHeaderLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~(saltA + 811613284 - saltB)));
                    }
                    else
                    {
                        sharedHeader = reader.ReadBytes(headerLength);
                    }

                    // Null when the assembly is unsigned or has an empty token. This changes
                    // whether the token pass after decoding runs.
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(executing));

                    stringKey = seed;
                    // The seed is cleared after it is folded in, so it is used once only.
                    seed = 0;
                    stringKey ^= 852427191 - saltA ^ saltB;
                    long integrityKey = IntegrityChecker.ComputeKey();
                    stringKey ^= (int)(uint)integrityKey;
                    stringKey ^= 814872971 + saltA - saltB;
                    stringKey ^= saltA ^ 171064028 ^ saltB;

                    int mixed = stringKey ^ 1634995390 - saltA - saltB;
                    int step = saltA + 2057146048 + saltB;
                    Iterators.XorIterator iterator = new Iterators.XorIterator((1885359411 ^ saltA) - saltB);
                    iterator.count = mixed;
                    IGenericCursor<int> cursor = ((IGenericCursorSource<int>)iterator).GetEnumerator();
                    try
                    {
                        while (cursor.MoveNext())
                        {
                            int current = cursor.GetCurrent();
                            mixed ^= current - step;
                            step -= 3 + mixed >> 8;
                        }
                    }
                    finally
                    {
                        if (cursor != null)
                        {
                            cursor.Close();
                        }
                    }

                    int product = mixed * (-811610148 - saltA + saltB) % (saltA ^ 1908867292 ^ saltB);
                    stringKey ^= -~-~-~~-~(saltA + -404349552 + saltB);
                    stringKey = product + stringKey;
                    state = state & (2141174435 - saltA ^ saltB) ^ saltA + 811622229 - saltB;
                    // Kept so that later lookups skip setup and reuse the same key.
                    streamKey = stringKey;
                    if (((int)options & ~-(-~-~~-(-~~((-1885359393 ^ saltA) + saltB)))) == 0)
                    {
                        state = -2057107605 - saltA ^ saltB;
                    }
                }
                else
                {
                    stringKey = streamKey;
                }

                // When the state check matches, a fixed three-character string is returned in
                // place of the entry, without any reading.
                if (state == saltA + 2057189893 + saltB)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(-2057145843 - saltA - saltB);
                    fallback[1] = '0';
                    fallback[2] = (char)(2057146019 + saltA + saltB);
                    return new string(fallback);
                }

                // Seek to the entry of the requested string
                int offset = key ^ (-871445329 - saltA ^ saltB) ^ stringKey;
                offset ^= (-1234659017 ^ saltA) - saltB;
                // The offset comes from the key, so each key seeks straight to its own entry with
                // no index.
                reader.GetStream().Position = offset;

                if (sharedHeader != null)
                {
                    header = sharedHeader;
                }
                else
                {
                    short headerSize;
                    if (sharedHeaderLength == -1)
                    {
                        headerSize = (short)(reader.ReadInt16() ^ (saltA + 811622798 ^ saltB) ^ offset);
                    }
                    else
                    {
                        headerSize = sharedHeaderLength;
                    }

                    // A size of zero leaves the header null.
                    if (headerSize == 0)
                    {
                        header = null;
                    }
                    else
                    {
                        header = reader.ReadBytes(headerSize);
                        for (int position = 0; position != header.Length; position++)
                        {
                            header[position] ^= (byte)(streamKey >> ((position & 3) << 3));
                        }
                    }
                }

                length = reader.ReadInt32() ^ offset ^ ~-(-~~-~-~((saltA ^ 2044524584) - saltB)) ^ stringKey;
                // This length value marks a redirect. The next four bytes give the target key. The
                // loop then either checks the cache for that key or reads its entry.
                if (length == -811615443 - saltA + saltB)
                {
                    // The entry points to another key
                    byte[] redirect = reader.ReadBytes(4);
                    key = (1223024219 ^ saltA) - saltB ^ stringKey;
                    key = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -key;
                }
                else
                {
                    currentState = state;
                    expectedState = saltA + 813219155 ^ saltB;
                    rawFlags = length;
                    check = currentState - 12;
                    // The high bits of the raw value carry the flags read below. Only the masked
                    // part is the byte count.
                    length &= -543179986 - saltA + saltB;
                    data = reader.ReadBytes(length);
                    token = publicKeyToken;
                    break;
                }
            }

            // Reached only after a redirect. The target may already be cached under its own key.
            if (stringCache.TryGetValue(key, out result))
                return result;
        }

        bool isNarrow = (rawFlags & (811617585 ^ saltA ^ saltB)) != 0;
        bool isCompressed = (rawFlags & saltA + -1700950453 + saltB) != 0;
        bool noCache = (rawFlags & 90337717 - saltA - saltB) != 0;

        // Decrypt the entry data
        byte headerByte = header[1];
        int count = data.Length;
        byte previous = (byte)(11 + count ^ 7 + headerByte);
        // Seeds a linear congruential generator. Each step yields 16 bits, used as two mask bytes
        // for two data positions.
        uint generator = (header[0] | (uint)header[2] << 8) + ((uint)previous << 3);
        ushort keyStream = 0;
        for (int position = 0; position < count; position++)
        {
            if ((position & 1) == 0)
            {
                generator = generator * (uint)(811663948 + saltA ^ saltB) + (uint)((1904667764 ^ saltA) - saltB);
                keyStream = (ushort)(generator >> 16);
            }

            byte mask = (byte)keyStream;
            keyStream >>= 8;
            byte current = data[position];
            data[position] = (byte)(current ^ headerByte ^ 3 + previous ^ mask);
            // The next byte's mask depends on this ciphertext byte, so bytes must be decoded
            // strictly in order.
            previous = current;
        }

        if ((token != null) != (currentState != expectedState))
        {
            for (int position = 0; position < length; position++)
            {
                byte tokenByte = token[7 & position];
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[position] = (byte)(data[position] ^ tokenByte);
            }
        }

        byte[] plain;
        int plainLength;
        if (!isCompressed)
        {
            plain = data;
            plainLength = length;
        }
        else
        {
            // A compressed entry starts with a 4-byte output length in a shuffled byte order.
            // Compressed data begins at index 4.
            plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[plainLength];
            Decompress(data, 4, plain);
        }

        // A narrow entry stores one byte per char. Otherwise two bytes, low byte first, make each
        // UTF-16 char.
        if (isNarrow && check == expectedState - 12)
        {
            char[] chars = new char[plainLength];
            for (int position = 0; position < plainLength; position++)
            {
                chars[position] = (char)plain[position];
            }

            result = new string(chars);
        }
        else
        {
            // With an odd length the last byte is never read, because the array holds plainLength
            // / 2 chars.
            char[] chars = new char[plainLength / 2];
            int j = 0;
            for (int position = 0; position < plainLength; position += 2)
            {
                chars[j++] = (char)(plain[position] | plain[1 + position] << 8);
            }

            result = new string(chars);
        }

        // If the state seen at read time differs from the expected state, the text is replaced by
        // a formatted number.
        check += -811615314 - saltA + saltB + (3 & check) << 5;
        if (check != expectedState - 12 + ((saltA ^ 1885359438 ^ saltB) + (expectedState - 12 & 3) << 5))
        {
            int number = key + length ^ -2056209363 - saltA - saltB ^ check & 2057147224 + saltA + saltB;
            StringBuilder format = new StringBuilder();
            int formatChar = saltA ^ 1885359465 ^ saltB;
            format.Append((char)(byte)formatChar);
            result = number.ToString(format.ToString());
        }

        // Entries flagged no-cache are decoded again on every lookup.
        if (!noCache & cacheResult)
        {
            // Intern the string to reduce memory usage from identical keys
            result = String.Intern(result);

            // Update the cache
            stringCache[key] = result;
        }

        return result;
    }

    /// <summary>
    /// Falls back to parsing FullName when GetName throws.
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

    /// <summary>
    /// Treats an empty token the same as no token, so callers only need to test for null.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        if (token != null && token.Length == 0)
        {
            token = null;
        }

        return token;
    }

    /// <summary>
    /// LZ-style decoder. Each control byte gives flags for the next eight items, starting at the
    /// lowest bit. A set bit means a 2-byte back-reference; a clear bit means a literal byte.
    /// Example: a first byte of 0x14 gives (0x14 &gt;&gt; 2) + 3 = 8 bytes to copy. The distance is
    /// the low 10 bits, so it is at most 1023.
    /// </summary>
    private static void Decompress(byte[] source, int index, byte[] target)
    {
        int written = 0;
        int bit = 128;
        int control = 0;
        int total = target.Length;

        while (written < total)
        {
            // Starting at 128 makes the first shift reach 256, so a control byte is read before
            // the first item.
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                control = source[index++];
            }

            if ((control & bit) != 0)
            {
                int copyCount = (source[index] >> 2) + 3;
                int distance = (source[index] << 8 | source[index + 1]) & 1023;
                index += 2;
                int from = written - distance;
                // A reference pointing before the start of the output stops decoding. The rest of
                // the target is left as zeros.
                if (from < 0)
                {
                    return;
                }

                // Copying byte by byte allows overlapping runs, where distance is smaller than
                // count, to repeat recent output.
                while ((copyCount = copyCount - 1) >= 0 && written < total)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[index++];
            }
        }
    }

    [Flags]
    private enum ResolverOptions
    {
        None = 0,
        Enabled = 16
    }

    /// <summary>
    /// Reads little-endian integers into a reusable 4-byte buffer. Not thread-safe; callers must
    /// hold the cache lock.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream stream;
        private byte[] buffer;

        public BinaryStreamReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops until count bytes have arrived, because Stream.Read may return fewer. It throws
        /// EndOfStreamException on a short stream.
        /// </summary>
        private void Fill(int count)
        {
            int total = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }

                buffer[0] = (byte)read;
                return;
            }

            do
            {
                read = stream.Read(buffer, total, count - total);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }

                total += read;
            } while (total < count);
        }

        public void Release()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }

            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, it does not throw at end of stream. It returns a shorter array trimmed to
        /// the bytes actually read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }

                total += read;
                count -= read;
            } while (count > 0);

            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }

            return result;
        }
    }
}
