using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Byte arrays as text for logs.
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// The bytes as uppercase hex, two digits each, without separators (0A FF gives "0AFF");
        /// null gives "null".
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            if (bytes == null)
            {
                return "null";
            }

            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
