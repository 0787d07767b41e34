/// <summary>
/// Scrambles data in place with a keystream from a linear congruential generator seeded by key
/// bytes 0 and 2. Each byte is also XORed with key[1] and the preceding input byte. The key needs
/// three bytes.
/// </summary>
internal static class PayloadCipher
{
    public static byte[] Scramble(byte[] key, byte[] data)
    {
        byte seed = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seed + 7);
        uint state = (uint)(key[0] + (uint)key[2] * 256) + (uint)(previous * 8);
        ushort random = 0;
        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0) { state = state * 0x343fd + 0x269ec3; random = (ushort)(state >> 16); }
            byte mask = (byte)random; random >>= 8;
            byte current = data[i]; data[i] = (byte)(current ^ seed ^ (byte)(previous + 3) ^ mask);
            previous = current;
        }
        return data;
    }
}
