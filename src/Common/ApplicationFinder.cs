/*
 * Resolves a file name to a full path, first against the current working directory and then in the
 * folder of the assembly that called Find. Every failure, including not finding the file, reaches
 * the caller as an InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace deploylib.Common
{
    public static class ApplicationFinder
    {
        public static string Find( string relativeName )
        {
            try {
                // we're running from the same folder
                if (File.Exists(relativeName)) {
                    return Path.GetFullPath( relativeName );
                }

                // GetCallingAssembly is evaluated inside Find, so this is the folder of the
                // caller's assembly, not necessarily this library's.
                var dir = System.IO.Directory.GetParent( Assembly.GetCallingAssembly().Location ).FullName;
                var findPath = Path.Combine( dir, relativeName );
                if (File.Exists(findPath)) {
                    return findPath;
                }

                // This not-found exception is caught just below and wrapped again, so callers see
                // it as the inner exception.
                throw new InvalidOperationException( $"Failed to locate [{relativeName}]" );
            }
            catch (Exception e) {
                throw new InvalidOperationException( $"Error incurred searching for [{relativeName}]", e );
            }
        }
    }
}
