using System;
using System.Security.Cryptography;
using System.Text;

namespace PeldaRia.Utils.Security
{
    /// <summary>
    /// Turns ASCII text into a value that is safe to store, and back. This build holds no key:
    /// EncryptAscii stores a one-way digest of the text (salted, so equal texts differ), and
    /// DecryptAscii reads nothing back, giving null for every value as for an unreadable one.
    /// Strings hidden with the maker's key therefore stay hidden, and a stored value has to be
    /// entered again.
    /// </summary>
    public static class SimpleCryptor
    {
        public static string EncryptAscii(string text)
        {
            if (text == null)
            {
                return null;
            }

            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            var input = Encoding.ASCII.GetBytes(text);
            var salted = new byte[salt.Length + input.Length];
            Buffer.BlockCopy(salt, 0, salted, 0, salt.Length);
            Buffer.BlockCopy(input, 0, salted, salt.Length, input.Length);

            using (var sha = SHA256.Create())
            {
                var digest = sha.ComputeHash(salted);
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(digest);
            }
        }

        /// <summary>
        /// Always null: no value can be read back without the key.
        /// </summary>
        public static string DecryptAscii(string value)
        {
            return null;
        }
    }
}
