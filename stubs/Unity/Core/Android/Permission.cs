// Stand-in for the Unity engine: UnityEngine.Android (this player is not an Android device).
using System.Collections.Generic;

namespace UnityEngine.Android
{
    /// <summary>Android runtime permissions; a permission the program requests is granted, as by a user who allows it.</summary>
    public struct Permission
    {
        private static readonly HashSet<string> Granted = new HashSet<string>();

        public static bool HasUserAuthorizedPermission(string permission) => Granted.Contains(permission);

        public static void RequestUserPermissions(string[] permissions)
        {
            Granted.UnionWith(permissions);
        }
    }
}
