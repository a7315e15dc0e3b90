using System;
using System.IO;

namespace deploylib.Tests
{
    /// <summary>A folder of the test's own, removed when disposed</summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps concurrent tests in separate folders.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "deploylib-" + Guid.NewGuid().ToString("N"));

        public TempFolder() => Directory.CreateDirectory(Path);

        /// <summary>
        /// Recursive, so any files left inside are removed too.
        /// </summary>
        public void Dispose() => Directory.Delete(Path, true);
    }
}
