// Stand-in for the Unity engine: UnityEngine.Android (this player is not an Android device).
namespace UnityEngine.Android
{
    /// <summary>Android runtime permissions; there is no Android system here, so nothing is granted and requests are not shown.</summary>
    public struct Permission
    {
        public static bool HasUserAuthorizedPermission(string permission) => false;

        public static void RequestUserPermissions(string[] permissions)
        {
        }
    }
}
