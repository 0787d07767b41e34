/*
 * Resolves integer ids to strings stored encoded in an embedded manifest resource. GetString
 * answers from a concurrent cache; otherwise EnsureHasString opens the resource once, reads a
 * header and derives `streamKey` from `pendingKey`, an assembly fingerprint and a sequence
 * checksum. Each lookup turns the id into a stream position and reads a key, a length-and-flags
 * word and the payload under a lock, because all reads share one stream position. The payload is
 * then decoded outside the lock and built into a string from one- or two-byte characters. The
 * results are interned and cached unless the entry says otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStrings
{
    /// <summary>
    /// Adjusted by the static constructor, consumed once during initialization and then zeroed.
    /// </summary>
    private static int pendingKey;
    /// <summary>
    /// Holds the decoded strings and also serves as the lock around every stream access.
    /// </summary>
    private static ConcurrentDictionary<int, string> _cachedStrings;
    /// <summary>
    /// Built during initialization and compared with seed-derived values to choose how each entry
    /// is finished.
    /// </summary>
    private static int integrityState;
    /// <summary>
    /// Stays null until the first cache miss; a non-null value marks initialization as done.
    /// </summary>
    private static BinaryStreamReader _accessor;
    private static int streamKey;
    /// <summary>
    /// Null when the assembly has no public key token.
    /// </summary>
    private static byte[] _publicKeyToken;
    /// <summary>
    /// Header choice: either one key shared by every entry, or a key length stored in
    /// `_usedStreamVersion`, where -1 means each entry carries its own length.
    /// </summary>
    private static byte[] _streamVersionToken;
    private static ResourceFlags flags;
    private static short _usedStreamVersion;

    /// <summary>
    /// Adds flag bit 16, which initialization later tests when it settles `integrityState`.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceStrings()
    {
        int seed = 1446378035;
        int salt = seed ^ -1402265483;
        _cachedStrings = new ConcurrentDictionary<int, string>();
        flags = (ResourceFlags)16 | flags;
        pendingKey -= -1436355071 + seed - salt;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int index)
    {
        string str;

        // Lock-free fast path; only misses reach EnsureHasString.
        if (_cachedStrings.TryGetValue(index, out str))
            return str;

        return EnsureHasString(index, true);
    }

    /// <summary>
    /// Loops because an entry can redirect to another index. After the first pass `checkCache` is
    /// true, so a redirect target that is already cached returns without reading the stream.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string EnsureHasString(int index, bool cacheResult)
    {
        int seed = 1675066984;
        int mask = -231457873 - seed;
        string str;
        bool checkCache = false;

        while (true)
        {
            if (checkCache && _cachedStrings.TryGetValue(index, out str))
                return str;
            checkCache = true;

            int key;
            int decisionSize;
            int length;
            int state;
            int expectedState;
            byte[] symmetricKey;
            byte[] targetBuffer;
            byte[] publicKeyToken;

            // Seeking and reading move the shared stream position, so two threads must not
            // interleave here.
            lock (_cachedStrings)
            {
                if (_accessor == null)
                {
                    Assembly thisAssembly = Assembly.GetExecutingAssembly();

                    integrityState |= (seed + 711766365) ^ mask;

                    StringBuilder resourceName = new StringBuilder();
                    int part = (-874836621 ^ seed) + mask;
                    // The resource name is rebuilt from bytes packed into integers, four
                    // characters per integer.
                    resourceName.Append((char)(byte)part).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8));
                    part = (seed + 1396853405) ^ mask;
                    resourceName.Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 8)).Append((char)(byte)part).Append((char)(byte)(part >> 16));
                    part = (-1496848029 ^ seed) + mask;
                    resourceName.Append((char)(byte)(part >> 24)).Append((char)(byte)part).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8));

                    _accessor = new BinaryStreamReader(thisAssembly.GetManifestResourceStream(resourceName.ToString()));

                    short streamVersionLength =
                      (short)(_accessor.ReadInt16()
                      ^ (short)(~(-231425366 - seed - mask) - 1));

                    // A zero length means no shared key follows; the next value is a fixed
                    // per-entry key length.
                    if (streamVersionLength == 0)
                        _usedStreamVersion = (short)(_accessor.ReadInt16() ^ (short)-((seed + 713369175) ^ mask));
                    else
                        _streamVersionToken = _accessor.ReadBytes(streamVersionLength);

                    AssemblyName name =
                      GetAssemblyNameForResource(thisAssembly);
                    // A missing token stays null, which changes whether the token mask is applied
                    // below.
                    _publicKeyToken =
                      GetPublicKeyFromName(name);

                    key = pendingKey;
                    // Cleared so that the one-time contribution cannot be applied again.
                    pendingKey = 0;
                    key ^= (-2099375323 ^ seed) - mask;
                    key ^= (int)AssemblyFingerprint.ComputeFingerprint();
                    key ^= -710117925 - seed + mask;
                    key ^= (seed + -1875424190) ^ mask;

                    int checksum = key ^ ((seed ^ 163128888) - mask);
                    int step = -713375338 - seed + mask;

                    // Folds every value of the sequence into `checksum`; the iterator is released
                    // in `finally` even if iteration throws.
                    IIterator<int> iterator = ((ISequence2<int>)new Sequences.TransformedSequence(713375453 + seed - mask) { Offset = checksum }).GetEnumerator();
                    try
                    {
                        while (iterator.Advance())
                        {
                            int value = iterator.Current();
                            checksum ^= value - step;
                            step -= (checksum + 3) >> 8;
                        }
                    }
                    finally
                    {
                        if (iterator != null)
                            iterator.Release();
                    }

                    key ^= ~((seed + 2131154725) ^ mask) - 2;
                    key += checksum * ((-231462830 - seed) ^ mask) % ((seed ^ 278785742) + mask);
                    // Stored so that later lookups skip initialization and reuse the key in the
                    // else branch.
                    streamKey = key;

                    integrityState = (integrityState & ((seed ^ -495698877) + mask)) ^ ((713369947 + seed) ^ mask);
                    if (((int)flags & (1 - ((seed ^ 309607618) + mask))) == 0)
                        integrityState = -231413911 - seed - mask;
                }
                else
                {
                    key = streamKey;
                }

                // When the state has this value, a fixed three-character string is returned
                // without reading any entry.
                if (integrityState == seed + 231501835 + mask)
                    return new string(new[] { (char)((seed ^ -309607433) - mask), '0', (char)((-231457913 - seed) ^ mask) });

                // The stream position comes from the index XORed with the key and constants, so
                // entries are not stored in index order.
                int bufferPosition = index ^ (-609313888 + seed + mask) ^ key;
                bufferPosition ^= 876375985 - seed - mask;

                _accessor.GetStream().Position =
                  bufferPosition;

                if (_streamVersionToken != null)
                    symmetricKey = _streamVersionToken;
                else
                {
                    short keyLength;
                    // -1 means the key length is stored in front of each entry, itself XORed with
                    // the position.
                    if (_usedStreamVersion == -1)
                        keyLength = (short)(_accessor.ReadInt16()
                          ^ ((231441243 + seed) ^ mask) ^ bufferPosition);
                    else
                        keyLength = _usedStreamVersion;

                    if (keyLength == 0)
                        symmetricKey = null;
                    else
                    {
                        symmetricKey = _accessor.ReadBytes(keyLength);
                        // Each key byte is XORed with one byte of `streamKey` chosen by i mod 4:
                        // i=5 gives 5&3=1, a shift of 8, so the second-lowest byte.
                        for (int i = 0; i != symmetricKey.Length; i++)
                            symmetricKey[i] ^= (byte)(streamKey >> ((3 & i) << 3));
                    }
                }

                // One word packs the payload length in its low bits and three flags in higher
                // bits.
                decisionSize =
                  _accessor.ReadInt32()
                  ^ bufferPosition
                  ^ (~(1810932643 - seed - mask) - 2)
                  ^ key;

                // Redirect entry: four bytes give the new index in the order 2, 0, 3, 1 from low
                // to high. The value is XORed with a negated derived value, and the loop repeats
                // for that index.
                if (decisionSize == ((seed + 231457873) ^ mask))
                {
                    byte[] intBytes = _accessor.ReadBytes(4);
                    index = (2021118904 - seed - mask) ^ key;
                    index = (intBytes[2] | intBytes[3] << 16
                            | intBytes[0] << 8 | intBytes[1] << 24)
                            ^ -index;
                    continue;
                }

                state = integrityState;
                expectedState = (711767897 + seed) ^ mask;
                length = decisionSize & ((-495698736 ^ seed) + mask);
                targetBuffer = _accessor.ReadBytes(length);
                publicKeyToken = _publicKeyToken;
            }

            // Flags are decoded outside the lock from the copy in `decisionSize`.
            bool useStringAsIs = (decisionSize & ((842283951 - seed) ^ mask)) != 0;
            bool useCompression = (decisionSize & ((seed ^ -846478545) - mask)) != 0;
            bool skipCache = (decisionSize & (-1916025775 + seed + mask)) != 0;

            // Needs a key of at least three bytes, since bytes 0, 1 and 2 seed the keystream.
            byte salt = symmetricKey[1];
            int count = targetBuffer.Length;
            byte previous = (byte)((11 + count) ^ (salt + 7));
            uint generator = (symmetricKey[0] | (uint)symmetricKey[2] << 8) + ((uint)previous << 3);
            ushort random = 0;

            for (int i = 0; i < count; i++)
            {
                // The linear congruential generator advances every second byte. Its upper 16 bits
                // supply two keystream bytes, low byte first: 0xABCD gives 0xCD for byte i and
                // 0xAB for byte i+1.
                if ((1 & i) == 0)
                {
                    generator = generator * (uint)((-306741460 ^ seed) - mask) + (uint)((715302172 + seed) ^ mask);
                    random = (ushort)(generator >> 16);
                }

                byte low = (byte)random;
                random >>= 8;
                byte current = targetBuffer[i];
                targetBuffer[i] = (byte)(current ^ salt ^ (3 + previous) ^ low);
                // Chaining uses the encoded byte, so each output depends on the previous input
                // byte.
                previous = current;
            }

            // The token mask is applied when token presence matches state equality: a token with
            // the expected state, or no token with an unexpected one.
            if ((publicKeyToken != null) == (expectedState == state))
            {
                for (int i = 0; i < length; i++)
                {
                    byte tokenByte = publicKeyToken[i & 7];
                    // Rotates left by three bits: 0x81 becomes 0x0C.
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    targetBuffer[i] = (byte)(targetBuffer[i] ^ tokenByte);
                }
            }

            int currentIndexOffset;
            byte[] tempBuffer;

            if (!useCompression)
            {
                tempBuffer = targetBuffer;
                currentIndexOffset = length;
            }
            else
            {
                // Compressed payloads start with the unpacked size, its bytes ordered 1, 0, 3, 2
                // from high to low, followed by data from offset 4.
                currentIndexOffset = targetBuffer[2] | targetBuffer[0] << 16
                                     | targetBuffer[3] << 8 | targetBuffer[1] << 24;
                tempBuffer = new byte[currentIndexOffset];
                Unpack(targetBuffer, 4, tempBuffer);
            }

            // The one-byte decoding is chosen only when the state equals the expected value;
            // otherwise characters are read as little-endian pairs.
            int bufferSize = state - 12;

            if (useStringAsIs && bufferSize == expectedState - 12)
            {
                char[] chars = new char[currentIndexOffset];
                for (int decrypted = 0;
                     decrypted < currentIndexOffset;
                     decrypted++)
                    chars[decrypted] = (char)tempBuffer[decrypted];
                str = new string(chars);
            }
            else
            {
                char[] chars = new char[currentIndexOffset / 2];
                int byteCount = 0;
                for (int charIndex = 0;
                     byteCount < currentIndexOffset;
                     byteCount += 2)
                    chars[charIndex++] =
                      (char)(tempBuffer[byteCount]
                        | tempBuffer[1 + byteCount] << 8);
                str = new string(chars);
            }

            bufferSize += (-231457746 - seed - mask + (3 & bufferSize)) << 5;
            // If the derived size differs from the expected one, the decoded text is replaced by a
            // number formatted with a one-character format string.
            if (bufferSize != expectedState - 12
              + (((309607760 ^ seed) + mask + ((expectedState - 12) & 3)) << 5))
            {
                int fallback = (length + index) ^ (-230521305 - seed - mask) ^ (bufferSize & ((seed ^ 309606830) + mask));
                str = fallback.ToString(((char)(byte)((-231457913 - seed) ^ mask)).ToString());
            }

            // `index` may have been changed by a redirect, so the result is cached under the
            // target index and the original id keeps going through EnsureHasString.
            if (!skipCache & cacheResult)
            {
                // Interned so equal strings share one instance across lookups.
                str = string.Intern(str);
                _cachedStrings[index] = str;
            }

            return str;
        }
    }

    #region Utilities

    private static AssemblyName GetAssemblyNameForResource(
      Assembly asm)
    {
        // If GetName throws, the name is parsed from FullName instead.
        try { return asm.GetName(); }
        catch { return new AssemblyName(asm.FullName); }
    }

    private static byte[] GetPublicKeyFromName(AssemblyName name)
    {
        byte[] key = name.GetPublicKeyToken();
        // An empty token is turned into null so unsigned assemblies take the same path as a
        // missing token.
        if (key != null && key.Length == 0)
            key = null;

        return key;
    }

    /// <summary>
    /// Expands back-reference compressed data. Each control byte supplies eight flags, lowest bit
    /// first: a clear flag copies one literal byte, and a set flag reads two bytes as a length of
    /// the top 6 bits plus 3 and a distance of the low 10 bits. Bytes 0x14 0x05 give length 8 and
    /// distance 5.
    /// </summary>
    private static void Unpack(byte[] source, int offset, byte[] target)
    {
        int byteCount = 0;
        int len = target.Length;
        int control = 0;
        // Starting at 128 makes the first shift reach 256, which forces a control byte to be read
        // before any data.
        int bit = 128;
        while (byteCount < len)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                control = source[offset++];
            }
            if ((control & bit) != 0)
            {
                int remaining = (source[offset] >> 2) + 3;
                int distance = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
                offset += 2;
                int from = byteCount - distance;
                // A reference before the start of the output stops unpacking and leaves the rest
                // of the target zeroed.
                if (from < 0)
                    return;
                // Copies one byte at a time so overlapping references repeat a pattern: distance 1
                // with length 5 repeats the last byte five times.
                while ((remaining = remaining - 1) >= 0 && byteCount < len)
                    target[byteCount++] = target[from++];
            }
            else
            {
                target[byteCount++] = source[offset++];
            }
        }
    }

    /// <summary>
    /// Little-endian reader sharing one 4-byte scratch buffer; it is only used under the cache
    /// lock.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream sourceStream;
        private byte[] ShortArray;

        public BinaryStreamReader(Stream sourceStream)
        {
            this.sourceStream = sourceStream;
            ShortArray = new byte[4];
        }

        public Stream GetStream()
        {
            return sourceStream;
        }

        public short ReadInt16()
        {
            FillBufferTo(2);

            return (short)(ShortArray[0] | (ShortArray[1] << 8));
        }

        public int ReadInt32()
        {
            FillBufferTo(4);

            return ShortArray[0] | (ShortArray[1] << 8) |
              (ShortArray[2] << 16) | (ShortArray[3] << 24);
        }

        private static void HandleUnexpectedEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; reaching the end throws
        /// EndOfStreamException.
        /// </summary>
        private void FillBufferTo(int num)
        {
            int nextOffset = 0;
            int bytesRead = 0;

            if (num == 1)
            {
                bytesRead = sourceStream.ReadByte();
                if (bytesRead == -1)
                    HandleUnexpectedEndOfStream();
                ShortArray[0] = (byte)bytesRead;
                return;
            }

            do
            {
                bytesRead = sourceStream.Read(ShortArray, nextOffset, num - nextOffset);
                if (bytesRead == 0)
                    HandleUnexpectedEndOfStream();
                nextOffset += bytesRead;
            } while (nextOffset < num);
        }

        /// <summary>
        /// Clears the field before closing, so a second call does nothing.
        /// </summary>
        public void CloseStream()
        {
            Stream sourceStream = this.sourceStream;

            this.sourceStream = null;

            if (sourceStream != null)
                sourceStream.Close();

            ShortArray = null;
        }

        /// <summary>
        /// Unlike ReadInt16 and ReadInt32, a short read at the end of the stream returns a shorter
        /// array instead of throwing.
        /// </summary>
        public byte[] ReadBytes(int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException();

            byte[] buffer = new byte[length];
            int num = 0;
            do
            {
                int num2 = sourceStream.Read(buffer, num, length);
                if (num2 == 0)
                    break;
                num += num2;
                length -= num2;
            }
            while (length > 0);
            if (num != buffer.Length)
            {
                byte[] array2 = new byte[num];
                Buffer.BlockCopy(buffer, 0, array2, 0, num);
                buffer = array2;
            }
            return buffer;
        }
    }

    #endregion Utilities
}
