/*
 * Provides raw Deflate compression and decompression for byte arrays, so unpack(pack(x)) returns
 * the original bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace ResPOS.Licensing
{
    static partial class extention_methods
    {
        public static byte[] pack(this byte[] uncompressed)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The inner using must end before ToArray, so that the final compressed block
                // reaches ms.
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress))
                {
                    ds.Write(uncompressed, 0, uncompressed.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The input must be Deflate data; malformed input makes CopyTo throw.
        /// </summary>
        public static byte[] unpack(this byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
            {
                MemoryStream oms = new MemoryStream();
                ds.CopyTo(oms);
                return oms.ToArray();
            }
        }
    }
}
