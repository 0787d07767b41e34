using System.Numerics;

namespace Warehouse.Data;

public static partial class Str
{
    /// <summary>
    /// The bytes read as one unsigned number, most significant first, written in the base of the
    /// alphabet's length with its characters as digits.
    /// </summary>
    public static string ToFormattedStringOld(this byte[] data, string alphabet)
    {
        BigInteger value = new BigInteger(data.Reverse().Concat(new byte[] { 0 }).ToArray());
        var text = new System.Text.StringBuilder();
        do
        {
            text.Insert(0, alphabet[(int)(value % alphabet.Length)]);
            value /= alphabet.Length;
        } while (value > 0);

        return text.ToString();
    }
}
