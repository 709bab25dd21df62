using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class TextUtils
    {
        private const string Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-._";

        /// <summary>
        /// A string of the given length from a cryptographic random source, such as a sign-in
        /// nonce.
        /// </summary>
        public static string GenerateRandomString(int length)
        {
            var builder = new StringBuilder(length);
            for (var i = 0; i < length; i++)
            {
                builder.Append(Characters[RandomNumberGenerator.GetInt32(Characters.Length)]);
            }
            return builder.ToString();
        }
    }
}
