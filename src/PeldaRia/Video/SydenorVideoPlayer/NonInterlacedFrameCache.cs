namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// Limits of the player's cache of loaded, not yet decoded frames.
    /// </summary>
    public static class NonInterlacedFrameCache
    {
        /// <summary>
        /// How many loaded frames the cache holds at most; the loader waits while it is full.
        /// </summary>
        public const int CacheSize = 1000;
    }
}
