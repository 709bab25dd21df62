using System;
using System.Security.Cryptography;
using System.Text;
using PeldaRia.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Text hashes as lowercase hex: an MD5 check sum for stored files, SHA-256 for sign-in nonces.
    /// </summary>
    public static class SimpleHasher
    {
        /// <summary>
        /// The 32-character MD5 hex of the text's UTF-8 bytes, as <see cref="InsecureHasher"/> makes it.
        /// </summary>
        public static string HashUtf8(string text)
        {
            return InsecureHasher.HashUtf8(text);
        }

        /// <summary>
        /// True when the hash (any letter case) is the text's <see cref="HashUtf8"/>.
        /// </summary>
        public static bool CheckHashUtf8(string text, string hash)
        {
            return InsecureHasher.CheckHashUtf8(text, hash);
        }

        /// <summary>
        /// The SHA-256 hex of the raw nonce, the form a sign-in request carries.
        /// </summary>
        public static string GenerateSHA256NonceFromRawNonce(string rawNonce)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(rawNonce ?? string.Empty)).BytesToString();
            }
        }
    }
}
