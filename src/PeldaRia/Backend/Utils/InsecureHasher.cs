using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PeldaRia.Utils;

namespace PeldaRia.Backend.Utils
{
    /// <summary>
    /// Hashing
    /// </summary>
    public static class InsecureHasher
    {
        /// <summary>
        /// Creates a hash from input bytes
        /// </summary>
        /// <param name="input">Data for hash</param>
        /// <returns>bytes of hash</returns>
        public static byte[] Hash(byte[] input)
        {
            // Empty or null input is returned unchanged, not hashed.
            if (input == null || input.Length == 0) return input;

            var alg = CreateAlgorithm();
            return alg.ComputeHash(input);
        }


        /// <summary>
        /// Creates a hash from an input stream
        /// </summary>
        /// <param name="stream">Data stream for hash</param>
        /// <returns>hash</returns>
        public static string Hash(Stream stream)
        {
            // The hash is MD5, turned into a string by StringUtils.BytesToString.
            if (stream == null) return null;

            var alg = CreateAlgorithm();
            return StringUtils.BytesToString(alg.ComputeHash(stream));
        }

        /// <summary>
        /// Creates a hash from an input string using the specified encoding
        /// </summary>
        /// <param name="input">Data for hash</param>
        /// <param name="encoding">Encoding for hash conversion</param>
        /// <returns>hash</returns>
        public static string Hash(string input, Encoding encoding)
        {
            // Returns null for a null or empty string, which CheckHash treats as matching only a
            // null hash.
            if (String.IsNullOrEmpty(input)) return null;

            using (var stringReaderStream = new StringReaderStream(input, encoding))
            {
                return Hash(stringReaderStream);
            }
        }

        /// <summary>
        /// Creates a hash from an input string using encoding Encoding.Unicode
        /// </summary>
        /// <param name="input">Data for hash</param>
        /// <returns>hash</returns>
        public static string Hash(string input)
        {
            // Encoding.Unicode is UTF-16LE, so the result differs from HashUtf8 for the same text.
            return Hash(input, Encoding.Unicode);
        }

        /// <summary>
        /// Creates a hash from an input string using the Encoding.UTF8
        /// </summary>
        /// <param name="input">Data for hash</param>
        /// <returns>hash</returns>
        public static string HashUtf8(string input)
        {
            return Hash(input, Encoding.UTF8);
        }


        /// <summary>
        /// Checks the match of input data and hash
        /// </summary>
        /// <param name="input">input data</param>
        /// <param name="hash">hash</param>
        /// <param name="encoding">Encoding for input data</param>
        /// <returns>True if input data fit with hash</returns>
        public static bool CheckHash(string input, string hash, Encoding encoding)
        {
            var h = Hash(input, encoding);
            if (h == null) return hash == null;

            // The comparison ignores case, so hex hashes in upper and lower case both match.
            return h.Equals(hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks the match of input data and hash with the input data encoding Encoding.Unicode
        /// </summary>
        /// <param name="input">input data</param>
        /// <param name="hash">hash</param>
        /// <returns>True if input data fit with hash</returns>
        public static bool CheckHash(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.Unicode);
        }


        /// <summary>
        /// Checks the match of input data and hash with the input data encoding Encoding.UTF8
        /// </summary>
        /// <param name="input">input data</param>
        /// <param name="hash">hash</param>
        /// <returns>True if input data fit with hash</returns>
        public static bool CheckHashUtf8(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.UTF8);
        }

        /// <summary>
        /// Creates a new MD5 instance on each call; it is never disposed.
        /// </summary>
        private static HashAlgorithm CreateAlgorithm()
        {
            var alg = MD5.Create();
            alg.Initialize();
            return alg;
        }
    }
}
