/*
 * Tests that ChangeTracking turns a directory deletion into deletions of everything recorded
 * beneath it. Also tests that ZipFilesystem, working on an in-memory archive in update mode,
 * replaces the target entry when a file is moved onto it.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using deploylib.Filesystem;
using deploylib.Filesystem.Changes;
using Xunit;

namespace deploylib.Tests
{
    public class ChangeTrackingTests
    {
        [Fact]
        public void ListsDeletedFilesAndFolders()
        {
            using (var tracking = new ChangeTracking())
            {
                tracking.DirectoryCreated("App_Data/cache");
                tracking.FileWritten("App_Data/cache/a.bin");
                tracking.FileWritten("bin/kept.dll");
                tracking.FileDeleted("web.old");

                Assert.True(tracking.IsFileExplicitlyModified("App_Data/cache/a.bin"));
                // Deleting App_Data overrides the earlier writes beneath it. The file stops
                // counting as modified and the nested folder counts as deleted, while bin/kept.dll
                // keeps its modified state.
                tracking.DirectoryDeleted("App_Data");

                Assert.False(tracking.IsFileExplicitlyModified("App_Data/cache/a.bin"));
                Assert.True(tracking.IsDirectoryExplicitlyDeleted("App_Data/cache"));
                Assert.True(tracking.IsFileExplicitlyModified("bin/kept.dll"));

                // Deletions come back with backslash separators, and folders end in a backslash.
                // The written file under the deleted folder is listed too. Sorting by path makes
                // the comparison independent of reporting order.
                var deletions = tracking.GetDeletions().Select(d => (d.Path, d.IsDirectory)).OrderBy(d => d.Path).ToList();
                Assert.Equal(new[]
                {
                    (@"App_Data\", true),
                    (@"App_Data\cache\", true),
                    (@"App_Data\cache\a.bin", false),
                    ("web.old", false)
                }, deletions);
            }
        }

        [Fact]
        public void MovingOntoAnArchivedFileReplacesIt()
        {
            using (var archive = new ZipFilesystem(new MemoryStream(), ZipArchiveMode.Update))
            {
                archive.WriteAllFileText("web.config", "old");
                archive.WriteAllFileText("web.new", "new");
                archive.MoveFile("web.new", "web.config");

                Assert.Equal("new", archive.ReadAllFileText("web.config"));
                // After the move only one entry remains, so the source entry is gone, not copied.
                Assert.Single(archive.GlobFiles("**/*"));
            }
        }
    }
}
