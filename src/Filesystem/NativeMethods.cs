using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable once CheckNamespace
// Consider this framework code and don't change the namespace please

namespace deploylib.Filesystem
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The result is written into pszPath, so the builder needs room for a full path before the
        /// call; it returns false when no relative path exists, as between different drives.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        internal static extern bool PathRelativePathTo([Out] StringBuilder pszPath,
            [In] string pszFrom, [In] FileAttributes dwAttrFrom, [In] string pszTo, [In] FileAttributes dwAttrTo);
    }
}
