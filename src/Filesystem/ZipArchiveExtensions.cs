/*
 * Finds a zip entry by path ignoring case, after converting separators to forward slashes. It
 * returns null when nothing matches.
 */
using deploylib.Common;
using System;
using System.IO.Compression;
using System.Linq;

namespace deploylib.Filesystem
{
    internal static class ZipArchiveExtensions
    {
        public static ZipArchiveEntry GetEntryCaseInsensitive(this ZipArchive archive, string name)
        {
            name = name.NormalizeToForwardSlashes();

            // If several entries differ only by case, the first in archive order wins.
            return archive.Entries.FirstOrDefault( z => z.FullName.Equals(name, StringComparison.OrdinalIgnoreCase) );
        }
    }
}
