/*
 * Formats a Version as four components or as major.minor. Unset parts print as -1, so new
 * Version(1, 2) gives 1.2.-1.-1.
 */
using System;

namespace deploylib.Common
{
    public static class VersionExtensions
    {
        public static string ToSimpleString(this Version version)
        {
            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
        public static string ToMajorMinor(this Version version)
        {
            return $"{version.Major}.{version.Minor}";
        }
    }
}
