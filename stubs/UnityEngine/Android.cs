// Stand-in for the device's permission dialog (UnityEngine.Android): a permission is granted once it
// has been requested.
using System.Collections.Generic;

namespace UnityEngine.Android
{
    public static class Permission
    {
        internal static readonly HashSet<string> granted = new HashSet<string>();
        public static bool HasUserAuthorizedPermission(string permission) => granted.Contains(permission);
        public static void RequestUserPermission(string permission)
        {
            Debug.Log("Permission requested and granted: " + permission);
            granted.Add(permission);
        }
    }
}
