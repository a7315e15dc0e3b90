using System;
using System.Collections.Generic;
using System.IO;

namespace deploylib.Filesystem
{
    /// <summary>
    /// Every relative path argument resolves against Root, so changing Root moves where later calls
    /// read and write.
    /// </summary>
    public interface IRelativeFilesystem : IDisposable
    {
        /// <summary>
        /// Location resolution is based on this root
        /// </summary>
        string Root { get; set; }

        Stream OpenFile(string relativePath);

        /// <summary>
        /// CreateAbsolutePath and CreateRelativePath convert between Root-relative and absolute
        /// forms.
        /// </summary>
        string CreateAbsolutePath(string relativePath);
        string CreateRelativePath(string absolutePath);

        void CreateDirectory(string relativePath);

        /// <summary>
        /// Check if a directory exists
        /// </summary>
        bool ContainsDirectory(string relativePath);

        /// <summary>
        /// Check if a file path exists
        /// </summary>
        bool ContainsFile(string relativePath);

        /// <summary>
        /// Takes plain path strings, resolved the same way as the other members.
        /// </summary>
        void CopyFile(string source, string destination);

        /// <summary>
        /// Delete a file
        /// </summary>
        void DeleteFile(string relativePath);

        /// <summary>
        /// Glob files
        /// </summary>
        IEnumerable<string> GlobFiles(string glob);

        /// <summary>
        /// Read file text
        /// </summary>
        string ReadAllFileText(string relativePath);

        /// <summary>
        /// Byte and text readers and writers come in pairs; use the byte form when the encoding
        /// must not be interpreted.
        /// </summary>
        byte[] ReadAllFileBytes(string relativePath);

        void WriteAllFileBytes(string relativePath, byte[] bytes);

        void WriteAllFileText(string relativePath, string text);

        DateTime GetLastWriteTimeUtc(string relativePath);

        /// <summary>
        /// Delete a directory
        /// </summary>
        void DeleteDirectory(string relativePath);

        void MoveFile(string relativePath, string relativeDestination);
    }

    
}
