/*
 * Packs a byte array into GZip-compressed base 64 text, and unpacks that text back into the same
 * bytes.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace SelleVan.Common
{
    /// <summary>
    /// Packs bytes into text for the project stream: GZip, then base 64.
    /// </summary>
    public static class Compression
    {
        public static string CompressBytes(byte[] bytes)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gZipStream = new GZipStream(output, CompressionMode.Compress))
                {
                    gZipStream.Write(bytes, 0, bytes.Length);
                }
                // The GZip stream is disposed first so its final block and footer are written;
                // ToArray still works on the closed MemoryStream.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static byte[] DecompressStringToBytes(string value)
        {
            using (MemoryStream input = new MemoryStream(Convert.FromBase64String(value)))
            using (GZipStream gZipStream = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                // Reads to the end of the stream, so the unpacked size need not be known
                // beforehand.
                gZipStream.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
