using System.IO;

namespace Warehouse.Data;

public static class ArrayExtensions
{
    /// <summary>
    /// Packs the byte arrays that a REST call posts into one request body: for each array in turn,
    /// its length as a little-endian Int32 (-1 for a null array), then its bytes.
    /// </summary>
    public static byte[] EncodeRestParameters(this byte[][] parameters)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        foreach (byte[] parameter in parameters)
        {
            writer.Write(parameter?.Length ?? -1);
            if (parameter != null)
                writer.Write(parameter);
        }
        writer.Flush();
        return stream.ToArray();
    }

    /// <summary>The index of the first item that matches, or -1.</summary>
    public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
    {
        for (int i = 0; i < list.Count; i++)
            if (match(list[i]))
                return i;
        return -1;
    }

    /// <summary>The index of the last item that matches, or -1.</summary>
    public static int LastIndexOf<T>(this IList<T> list, Predicate<T> match)
    {
        for (int i = list.Count - 1; i >= 0; i--)
            if (match(list[i]))
                return i;
        return -1;
    }

    /// <summary>Whether the value equals one of the values.</summary>
    public static bool IsIn<T>(this T value, params T[] values) => values.Contains(value);

    /// <summary>The bytes left in the stream, read to its end.</summary>
    public static byte[] ToArray(this Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}
