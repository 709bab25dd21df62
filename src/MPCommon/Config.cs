namespace MPCommon
{
    /// <summary>
    /// Settings of the multiplayer code, set by the app's configuration at start.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Turns on the debug logs of multiplayer and related request code.
        /// </summary>
        public static bool Debug { get; set; }
    }
}
