using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

static class IntegrityGuard
{
    static TeaCipher cipher = new TeaCipher();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long GetIntegrityKey()
    {
        // Only callers inside this assembly get a key; any other caller, or a failed stack check,
        // gets 0.
        if (Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly ||
            !CheckTrace())
            return 0;

        // The lock makes the read, compute and store of the cached key one step, so two threads
        // cannot both derive and store it at once.
        lock (cipher)
        {
            // The constructor stores 0, so 0 here means the key has not been derived yet and is
            // built once, then cached in encrypted form.
            var sKey = cipher.Decrypt();
            if (sKey == 0)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var data = new List<byte>();
                AssemblyName name;
                try
                {
                    name = assembly.GetName();
                }
                catch
                {
                    // Fallback when GetName throws: the name is parsed from FullName instead.
                    name = new AssemblyName(assembly.FullName);
                }

                byte[] token = name.GetPublicKeyToken();
                // An empty token is treated like no token, so unsigned builds add no token bytes
                // at all.
                if (token?.Length == 0)
                    token = null;
                if (token != null)
                    data.AddRange(token);
                data.AddRange(Encoding.Unicode.GetBytes(name.Name));
                // The two ints are added byte by byte in a fixed interleaved order; changing the
                // order or the shifts changes every derived key.
                int i1 = GetMetadataToken(typeof(IntegrityGuard));
                int i2 = FourthHashSeed.ComputeFifthSeed();
                data.Add((byte) (i1 >> 16));
                data.Add((byte) (i2 >> 8));
                data.Add((byte) i1);
                data.Add((byte) i2);
                data.Add((byte) (i1 >> 24));
                data.Add((byte) (i2 >> 16));
                data.Add((byte) (i1 >> 8));
                data.Add((byte) (i2 >> 24));

                int count = data.Count;
                unchecked
                {
                    ulong h = 0;
                    // One-at-a-time style mixing over all bytes; unchecked so the shifts and adds
                    // wrap instead of throwing.
                    for (int i = 0; i != count; i++)
                    {
                        h += data[i];
                        h += h << 20;
                        h ^= h >> 12;
                        // Each input byte is zeroed right after it is mixed in, so the list holds
                        // no input once the loop ends.
                        data[i] = default(byte);
                    }
                    // Final avalanche steps, then a fixed XOR mask; the result must stay the same
                    // across runs for the same assembly.
                    h += h << 6;
                    h ^= h >> 22;
                    h += h << 30;
                    sKey = (long) h;
                    sKey ^= -7893019994111735163L;
                }

                cipher.Encrypt(sKey);
            }
            return sKey;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool CheckTrace()
    {
        if (!CheckCallerFrame())
            return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool CheckCallerFrame()
    {
        // Frame 0 is this method, 1 is CheckTrace, 2 is the guarded method, so frame 3 is whoever
        // called the guarded method.
        var trace = new StackTrace();
        var frame = trace.GetFrame(3);
        var method = frame == null ? null : frame.GetMethod();
        var type = method == null ? null : method.DeclaringType;
        // A frame declared on RuntimeMethodHandle means the guarded method was reached through
        // reflection, which is refused.
        if (type == typeof(RuntimeMethodHandle))
            return false;
        if (type == null)
            return false;
        if (type.Assembly != typeof(IntegrityGuard).Assembly)
            return false;
        return true;
    }

    static int GetMetadataToken(System.Type type)
    {
        return type.MetadataToken;
    }

    sealed class FirstHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeFirstSeed()
        {
            // The seed classes call one another. Every chain ends in ComputeSixthSeed, which only
            // reads metadata tokens, so there is no endless recursion.
            return HashMixer.MixSecond(HashMixer.MixSecond(ThirdHashSeed.ComputeFourthSeed(),
                HashMixer.MixFirst(GetMetadataToken(typeof(FirstHashSeed)), SecondHashSeed.ComputeThirdSeed())),
                GetMetadataToken(typeof(SixthHashSeed)));
        }
    }

    /// <summary>
    /// Holds the cached 64-bit key only in TEA-encrypted form, as two 32-bit halves.
    /// </summary>
    sealed class TeaCipher
    {
        int low;
        int high;

        internal TeaCipher()
        {
            // Stores an encrypted 0, which GetIntegrityKey reads as "not derived yet".
            Encrypt(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            // A rejected caller gets a fixed non-zero value. GetIntegrityKey does not derive the
            // key for a non-zero value.
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
                return 2918384;

            if (!CheckTrace())
                return 2918384;

            var sKey = new[] { 0x1A2B3C4D, 0x2B3C4D5E, 0x3C4D5E6F, 0x4D5E6F70 };

            var v0 = low;
            var v1 = high;
            unchecked
            {
                int delta = (int) 0x9E3779B9;
                // Start sum is 32 times delta, wrapped to 32 bits, so the decrypt rounds run the
                // encrypt rounds backwards.
                int sum = (int) 0xC6EF3720;
                for (int i = 0; i != 32; i++)
                {
                    v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ sum + sKey[sum >> 11 & 3];
                    sum -= delta;
                    v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ sum + sKey[sum & 3];
                }
                // The key words are wiped after use.
                for (var i = 0; i != 4; i++)
                    sKey[i] = default(int);
                // v0 becomes the low 32 bits and v1 the high 32 bits. The cast to uint keeps v0
                // from sign-extending into the high half.
                ulong s64 = (ulong) v1 << 32;
                s64 |= (uint) v0;
                return (long) s64;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long value)
        {
            // Calls from outside the assembly, or with a failed stack check, leave the stored
            // value unchanged.
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
                return;

            if (!CheckTrace())
                return;

            var sKey = new[] { 0x1A2B3C4D, 0x2B3C4D5E, 0x3C4D5E6F, 0x4D5E6F70 };

            unchecked
            {
                int delta = (int) 0x9E3779B9;
                // The value is split into a low half v0 and a high half v1. Decrypt puts them back
                // in the same order.
                int v0 = (int) value;
                int v1 = (int) (value >> 32);
                var sum = 0;

                for (int i = 0; i != 32; i++)
                {
                    v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + sKey[sum & 3];
                    sum += delta;
                    v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + sKey[sum >> 11 & 3];
                }

                for (int i = 0; i != 4; i++)
                    sKey[i] = default(int);

                low = v0;
                high = v1;
            }
        }
    }

    sealed class SecondHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeThirdSeed()
        {
            return HashMixer.MixFirst(GetMetadataToken(typeof(ThirdHashSeed)),
                GetMetadataToken(typeof(FifthHashSeed)) ^ HashMixer.MixSecond(GetMetadataToken(typeof(SecondHashSeed)),
                    HashMixer.MixThird(GetMetadataToken(typeof(SixthHashSeed)), FifthHashSeed.ComputeSixthSeed())));
        }
    }

    sealed class ThirdHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeFourthSeed()
        {
            return unchecked(HashMixer.MixThird(
                HashMixer.MixFirst(SecondHashSeed.ComputeThirdSeed() ^ 527758446, GetMetadataToken(typeof(FifthHashSeed))),
                HashMixer.MixSecond(GetMetadataToken(typeof(FourthHashSeed)) ^ GetMetadataToken(typeof(SixthHashSeed)), -1187427338)));
        }
    }

    sealed class FourthHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeFifthSeed()
        {
            return HashMixer.MixThird(HashMixer.MixSecond(GetMetadataToken(typeof(SecondHashSeed)),
                HashMixer.MixThird(GetMetadataToken(typeof(FourthHashSeed)), GetMetadataToken(typeof(FirstHashSeed)))),
                SixthHashSeed.ComputeSeventhSeed());
        }
    }

    sealed class FifthHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSixthSeed()
        {
            return HashMixer.MixThird(GetMetadataToken(typeof(FifthHashSeed)),
                HashMixer.MixFirst(GetMetadataToken(typeof(FourthHashSeed)),
                    HashMixer.MixSecond(GetMetadataToken(typeof(SecondHashSeed)),
                        HashMixer.MixThird(GetMetadataToken(typeof(ThirdHashSeed)),
                            HashMixer.MixFirst(GetMetadataToken(typeof(FirstHashSeed)), GetMetadataToken(typeof(SixthHashSeed)))))));
        }
    }

    sealed class SixthHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSeventhSeed()
        {
            return HashMixer.MixFirst(GetMetadataToken(typeof(SixthHashSeed)),
                HashMixer.MixThird(HashMixer.MixSecond(GetMetadataToken(typeof(FirstHashSeed)), GetMetadataToken(typeof(FourthHashSeed))),
                    HashMixer.MixThird(GetMetadataToken(typeof(ThirdHashSeed)) ^ 1789046586, FirstHashSeed.ComputeFirstSeed())));
        }
    }

    static class HashMixer
    {
        internal static int MixFirst(int i, int j)
        {
            // Operator precedence applies: + binds tighter than ^, so this is i ^ (j + constant).
            return i ^ j + 1237647043;
        }
        internal static int MixSecond(int i, int j)
        {
            return i - 962207039
                ^ j - 1852680286;
        }
        internal static int MixThird(int i, int j)
        {
            return i ^ (j + 1626239412
                ^ i - j);
        }
    }
}
