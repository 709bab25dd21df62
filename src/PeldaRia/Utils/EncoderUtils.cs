/*
 * Turns text into UTF-8 bytes compressed with gzip, and expands gzip or zlib data back into text,
 * from raw bytes or from base64. Every expanding path ends in ReadAll, which decodes the stream as
 * UTF-8 to its end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// UTF-8 text to and from gzip or zlib compressed bytes, raw or as base64.
    /// </summary>
    public static class EncoderUtils
    {
        public static byte[] ToGzipBytes(string text)
        {
            using (var output = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray, so its last block and trailer are
                // already in output when the bytes are copied.
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        public static string UncompressGzipToString(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            {
                return ReadAll(gzip);
            }
        }

        /// <summary>
        /// Declared as an extension, so text.ToBase64GzipString() works as well.
        /// </summary>
        public static string ToBase64GzipString(this string text)
        {
            return Convert.ToBase64String(ToGzipBytes(text));
        }

        public static string FromBase64GzipString(string base64)
        {
            // Convert.FromBase64String throws FormatException on invalid base64 before any
            // decompression starts.
            return UncompressGzipToString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// Expands base64 zlib data (a two-byte header, deflate data and a checksum).
        /// </summary>
        public static string FromBase64ZlibCompressedString(string base64)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(base64)))
            using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
            {
                return ReadAll(zlib);
            }
        }

        private static string ReadAll(Stream stream)
        {
            // Decodes as UTF-8 to the end. Disposing the reader also closes the stream it reads.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
