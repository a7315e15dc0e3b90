/*
 * Filesystem operations on paths relative to Root. Each operation joins its relative path onto
 * Root and then calls System.IO. GlobFiles walks every file below Root, turns each into a
 * forward-slash path relative to Root, and keeps those that match the glob. CreateRelativePath
 * converts back the other way through a native call. Dispose has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DotNet.Globbing;

namespace deploylib.Filesystem
{
    public class RawFilesystem : IRelativeFilesystem
    {
        /// <summary>
        /// Glob matching ignores case, so "*.CONFIG" matches "bin/web.config".
        /// </summary>
        private readonly GlobOptions _globOptions = new GlobOptions
        {
            Evaluation = new EvaluationOptions
            {
                CaseInsensitive = true
            }
        };

        public string Root { get; set; }

        public RawFilesystem(string root)
        {
            Root = root;
        }

        public Stream OpenFile(string relativePath) => File.Open(CreateAbsolutePath(relativePath), FileMode.Open);

        /// <summary>
        /// Path.Combine returns relativePath unchanged when it is rooted, so an absolute argument
        /// bypasses Root.
        /// </summary>
        public string CreateAbsolutePath(string relativePath) => Path.Combine(Root, relativePath);

        public string CreateRelativePath(string absolutePath)
        {
            // Root is passed with the directory attribute and the target with the normal
            // attribute, and the result is read back from this 260-character buffer.
            var relative = new StringBuilder(260);
            NativeMethods.PathRelativePathTo(relative, Root, FileAttributes.Directory, absolutePath, FileAttributes.Normal);
            return relative.ToString();
        }

        public void CreateDirectory(string relativePath) => System.IO.Directory.CreateDirectory(CreateAbsolutePath(relativePath));

        public bool ContainsDirectory(string relativePath) => System.IO.Directory.Exists(CreateAbsolutePath(relativePath));

        public bool ContainsFile(string relativePath) => File.Exists(CreateAbsolutePath(relativePath));

        /// <summary>
        /// The last argument is true, so an existing destination is overwritten.
        /// </summary>
        public void CopyFile(string source, string destination) => File.Copy(CreateAbsolutePath(source), CreateAbsolutePath(destination), true);

        public void DeleteFile(string relativePath) => File.Delete(CreateAbsolutePath(relativePath));

        public IEnumerable<string> GlobFiles(string glob)
        {
            var pattern = Glob.Parse(glob, _globOptions);
            // Files are enumerated lazily and Root's length is cut off each full path. For
            // example, with Root "C:\site", "C:\site\bin\a.dll" becomes "\bin\a.dll", then
            // "/bin/a.dll", then "bin/a.dll" before matching.
            return System.IO.Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(Root.Length).NormalizeToForwardSlashes().TrimStart('/'))
                .Where(f => pattern.IsMatch(f));
        }

        public string ReadAllFileText(string relativePath) => File.ReadAllText(CreateAbsolutePath(relativePath));

        public byte[] ReadAllFileBytes(string relativePath) => File.ReadAllBytes(CreateAbsolutePath(relativePath));

        public void WriteAllFileBytes(string relativePath, byte[] bytes) => File.WriteAllBytes(CreateAbsolutePath(relativePath), bytes);

        public void WriteAllFileText(string relativePath, string text) => File.WriteAllText(CreateAbsolutePath(relativePath), text, Common.Utf8.WithoutBom);

        public DateTime GetLastWriteTimeUtc(string relativePath) => File.GetLastWriteTimeUtc(CreateAbsolutePath(relativePath));

        /// <summary>
        /// The delete is recursive, so the directory's contents go with it.
        /// </summary>
        public void DeleteDirectory(string relativePath) => System.IO.Directory.Delete(CreateAbsolutePath(relativePath), true);

        public void MoveFile(string relativePath, string relativeDestination) => File.Move(CreateAbsolutePath(relativePath), CreateAbsolutePath(relativeDestination));

        public void Dispose()
        {
        }
    }
}
