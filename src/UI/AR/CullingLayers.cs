namespace Sydenor.UI.AR
{
    /// <summary>
    /// Layers that the AR camera and light cull by.
    /// </summary>
    public static class CullingLayers
    {
        /// <summary>
        /// The riders' avatars and their title views; the AR light lights only this layer (9).
        /// </summary>
        public const int AvatarRider = 9;
    }
}
