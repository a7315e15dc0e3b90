using System.Text.RegularExpressions;

namespace deploylib.Filesystem
{
    public static class PathExtensions
    {
        /// <summary>
        /// Normalizes the slashes of a path and treats its final component as a directory or a file
        /// </summary>
        /// <param name="mode">How to treat the final component</param>
        /// <param name="trailingSlash">Whether a directory ends with a slash</param>
        public static string NormalizePath(this string path, PathNormalizeMode mode, bool trailingSlash)
        {
            var normalized = path.NormalizeSlashes(PathSlashMode.ForwardSlashes);
            // In Guess mode the path counts as a directory only if it ends in a slash after
            // normalizing.
            var isDirectory = mode == PathNormalizeMode.AsDirectory || (mode == PathNormalizeMode.Guess && normalized.EndsWith("/"));

            normalized = normalized.TrimEnd('/');
            // "a\\b//c/" gives "a/b/c/" as a directory with trailingSlash and "a/b/c" as a file.
            // An empty path as a directory gives "/".
            return isDirectory && trailingSlash ? normalized + "/" : normalized;
        }

        public static string NormalizeToForwardSlashes(this string path) => path.NormalizeSlashes(PathSlashMode.ForwardSlashes);

        public static string NormalizeToBackslashes(this string path) => path.NormalizeSlashes(PathSlashMode.Backslashes);

        private static string NormalizeSlashes(this string path, PathSlashMode mode)
        {
            // Any run of mixed slashes collapses to one separator, including a leading double
            // slash.
            return Regex.Replace(path, @"[/\\]+", mode == PathSlashMode.Backslashes ? @"\" : "/");
        }
    }
}
