using UnityEngine;

namespace PeldaRia.Video.Layers.VideoPlayers
{
    /// <summary>
    /// Destroying Unity objects that video layers create (textures, materials, game objects).
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Destroys the object now when immediate is set, else at the end of the frame as Unity
        /// does; null is ignored.
        /// </summary>
        public static void Destroy(this Object obj, bool immediate)
        {
            if (obj == null)
            {
                return;
            }

            if (immediate)
            {
                Object.DestroyImmediate(obj);
            }
            else
            {
                Object.Destroy(obj);
            }
        }
    }
}
