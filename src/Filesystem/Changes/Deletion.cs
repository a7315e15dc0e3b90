/*
 * One path to delete, marked as a directory or a file.
 */
namespace deploylib.Filesystem.Changes
{
    public class Deletion
    {
        public string Path { get; set; }
        public bool IsDirectory { get; set; }
    }
}
