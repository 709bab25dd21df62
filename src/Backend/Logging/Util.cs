namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Helpers of the log-once loggers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// A hash of the objects' texts that stays the same between runs (the hashes are stored);
        /// null when there are no objects.
        /// </summary>
        public static int? CountHash(object[] objects)
        {
            if (objects == null || objects.Length == 0)
            {
                return null;
            }
            unchecked
            {
                // FNV-1a over the characters of each object's text, with a separator between them.
                uint hash = 2166136261;
                foreach (var obj in objects)
                {
                    foreach (var c in obj?.ToString() ?? string.Empty)
                    {
                        hash = (hash ^ c) * 16777619;
                    }
                    hash = (hash ^ 0x1F) * 16777619;
                }
                return (int)hash;
            }
        }
    }
}
