// Stand-in for the Unity engine: UnityEngine.SceneManagement (the program imports the namespace; the player has one scene).
namespace UnityEngine.SceneManagement
{
    /// <summary>Scene loading; the stand-in runs a single scene that the host builds, so there is nothing to load.</summary>
    public static class SceneManager
    {
    }
}
