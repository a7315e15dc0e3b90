/*
 * Recursively deletes a directory tree, children first, leaving in place any file or directory
 * that is hidden, offline, read-only, a reparse point, system or dot-named. Every ancestor of a
 * kept item is kept too. A failure anywhere triggers whole-directory retries with a pause between
 * attempts. The result is true only when the given directory itself is gone.
 */
using System;
using System.IO;
using System.Threading;

namespace deploylib.Common
{
    public static class Directory
    {
        /// <summary>
        /// Carrying any one of these attributes is enough to skip an item. Skipping reparse points
        /// also means links are never followed into their targets.
        /// </summary>
        static readonly FileAttributes[] IgnoredAttributes = new[] {
            FileAttributes.Hidden,
            FileAttributes.Offline,
            FileAttributes.ReadOnly,
            FileAttributes.ReparsePoint,
            FileAttributes.System
        };

        public static bool Delete(string directory, TextWriter output, int retries = 3, int retryDistance = 3000, Action<string, int, Exception, Exception> onRetriesExceeded = null)
        {
            try {
                var info = new DirectoryInfo( directory );
                // A name like ".git" is skipped the same way as a hidden directory.
                if ( info.Attributes.HasAnyFlag( IgnoredAttributes ) || info.Name.StartsWith( "." ) ) {
                    output.WriteLine( $"Skipping '{directory}' as it's marked as hidden, read-only or system" );
                    return false;
                }

                bool childSkipped = false;
                // Children go first because the final Directory.Delete is non-recursive and would
                // fail on a non-empty directory. A child that was skipped, or that failed after
                // its own retries, makes this directory be kept.
                foreach (var childDirectory in System.IO.Directory.EnumerateDirectories( directory, "*.*", SearchOption.TopDirectoryOnly )) {
                    if (!Delete( childDirectory, output, retries, retryDistance, onRetriesExceeded ) ) {
                        childSkipped = true;
                    }
                }

                foreach (var file in System.IO.Directory.EnumerateFiles( directory )) {
                    var fileInfo = new FileInfo( file );
                    if ( !fileInfo.Attributes.HasAnyFlag( IgnoredAttributes ) && !fileInfo.Name.StartsWith( "." ) ) {
                        output.WriteLine( $"Deleting {fileInfo}..." );
                        fileInfo.Delete();
                    }
                    else {
                        output.WriteLine( $"Skipping '{fileInfo}' as it's marked as hidden, read-only or system" );
                        childSkipped = true;
                    }
                }

                // Skipped items stay in place, so the directory cannot be empty. Returning false
                // propagates the keep decision up to every parent.
                if ( childSkipped ) {
                    output.WriteLine( $"Skipping '{directory}' because a child directory or file is marked as hidden, read-only or system" );
                    return false;
                }

                output.WriteLine( $"Deleting {directory}..." );
                System.IO.Directory.Delete( directory, false );
                return true;
            }
            catch (Exception e) {
                // Any exception, e.g. a locked file, re-runs the whole Delete. It passes retries 0
                // so nested calls don't start their own retry loops, and a false result is turned
                // into an IOException so it counts as a failed attempt. With the defaults of 3
                // retries and 3000 ms, that is up to 3 attempts with 2 pauses, about 6 seconds.
                Exception exception = e;
                for (int i = 1; i <= retries;i++) {
                    exception = null;
                    try {
                        output.WriteLine( $"Deleting {directory}...  (retry {i} of {retries})" );
                        if ( Delete( directory, output, 0, retryDistance ) ) {
                            break;
                        }
                        throw new IOException( $"'{directory}' could not be deleted" );
                    }
                    catch(Exception delEx) {
                        exception = delEx;
                        if ( i < retries ) {
                            Thread.Sleep( retryDistance );
                        }
                    }
                }
                if (exception != null) {
                    // The callback gets the directory, the retry count, the first exception and
                    // the last one.
                    onRetriesExceeded?.Invoke( directory, retries, e, exception );
                    return false;
                }
                else {
                    return true;
                }
            }
        }
    }
}
