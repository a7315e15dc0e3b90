/*
 * Supplies the fixed application and website names and derives the install directory as the
 * application name under the default website's physical root.
 */
using System.Collections.Generic;

namespace deploylib.Common
{
    public static class Defaults
    {
        public static string ApplicationName => "VelbeVik";

        public static string WebsiteName => "Default Web Site";

        public static string InstallationDirectory()
        {
            string webRoot;
            try {
                webRoot = IIS.IIS.GetDefaultWebsitePhysicalPath();
            }
            catch (KeyNotFoundException) {
                // Falls back to a relative root, e.g. "Default Web Site\VelbeVik", resolved
                // against the working directory.
                webRoot = WebsiteName;
            }
            return System.IO.Path.Combine( webRoot, ApplicationName );
        }
    }
}
