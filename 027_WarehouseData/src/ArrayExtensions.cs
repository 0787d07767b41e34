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
}
