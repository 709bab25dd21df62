using UnityEngine;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Lets a game object be destroyed through itself; null is ignored.
    /// </summary>
    public static class GameObjectDestroyExtension
    {
        public static void Destroy(this GameObject gameObject)
        {
            if (gameObject != null)
            {
                Object.Destroy(gameObject);
            }
        }
    }
}
