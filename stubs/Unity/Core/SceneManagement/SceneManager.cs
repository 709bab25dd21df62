// Stand-in for the Unity engine: UnityEngine.SceneManagement.Scene (the player has one scene, which the host builds).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>The scene: its root objects are the GameObjects without a parent (loaded assets are not in it).</summary>
    public struct Scene
    {
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in GameObject.AllSceneObjects())
            {
                if (!go.isAsset && ReferenceEquals(go.transform.parent, null))
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }
}
