namespace Sydenor
{
    /// <summary>
    /// Unity layers that the app's own cameras draw apart from the rest of the scene.
    /// </summary>
    public static class Layers
    {
        /// <summary>
        /// The route preview map: its camera, trajectory and markers, drawn by the map camera only.
        /// </summary>
        public const int RoutePreviewMap = 10;
    }
}
