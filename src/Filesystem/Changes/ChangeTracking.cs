/*
 * Records file and directory creations and deletions as marker entries in an in-memory zip. Each
 * marker is named by the item's normalized relative path plus a marker name, and its text holds
 * that normalized path. Created and Deleted markers for the same path replace each other. Deleting
 * a directory cascades to every created file and directory recorded beneath it. GetDeletions turns
 * all Deleted markers back into backslash paths. Disposing releases the archive and its stream.
 */
using deploylib.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace deploylib.Filesystem.Changes
{
    public class ChangeTracking : IDisposable
    {
        /// <summary>
        /// All tracking state lives here. Update mode is required because markers are both read and
        /// deleted and then rewritten.
        /// </summary>
        private readonly ZipFilesystem _tracker;
        private const string MarkerFileCreated = "FILE.CREATED";
        private const string MarkerDirectoryCreated = "DIRECTORY.CREATED";
        private const string MarkerFileDeleted = "FILE.DELETED";
        private const string MarkerDirectoryDeleted = "DIRECTORY.DELETED";
        private bool _disposed;

        public ChangeTracking()
        {
            // Passing false for leaveStreamOpen means disposing the archive also disposes this
            // MemoryStream.
            _tracker = new ZipFilesystem( new MemoryStream(), ZipArchiveMode.Update, false );
        }

        private string NormalizeDirectory(string directory)
        {
            return directory.NormalizePath( PathNormalizeMode.AsDirectory, true ).NormalizeToForwardSlashes();
        }

        private string NormalizeFilename(string filename)
        {
            return filename.NormalizePath( PathNormalizeMode.AsFile, true ).NormalizeToForwardSlashes();
        }

        /// <summary>
        /// Does nothing when the marker is absent, so the paired calls below are safe on paths
        /// never seen before.
        /// </summary>
        private void RemoveMarker( string relativePath, string name )
        {
            var deletedMarker = NormalizeFilename( Path.Combine( relativePath, name ) );
            if ( _tracker.ContainsFile( deletedMarker ) ) {
                _tracker.DeleteFile( deletedMarker );
            }
        }

        public void DirectoryCreated(string relativePath)
        {
            // when a directory is created, remove all "Deleted" markers
            RemoveMarker( relativePath, MarkerDirectoryDeleted );
            // For example, DirectoryCreated("a\b") writes an entry under "a/b" named
            // DIRECTORY.CREATED whose text is the normalized "a/b" path. Glob results return the
            // marker name, and this text maps them back to the tracked path.
            _tracker.WriteAllFileText( NormalizeFilename( Path.Combine( relativePath, MarkerDirectoryCreated ) ), NormalizeDirectory( relativePath ) );
        }

        public void DirectoryDeleted(string relativePath)
        {
            // when a directory is deleted, remove all "Created" markers
            RemoveMarker( relativePath, MarkerDirectoryCreated );
            // This directory's own Created marker was removed above, so the cascade globs below
            // can never lead back into the same directory.
            _tracker.WriteAllFileText( NormalizeFilename( Path.Combine( relativePath, MarkerDirectoryDeleted ) ), NormalizeDirectory( relativePath ) );

            var normalizedDir = NormalizeDirectory( relativePath );

            // normalised dir will end with a "/" so the pattern appends no further separator
            var pattern = normalizedDir + "**/" + MarkerFileCreated;
            // Snapshotted because FileDeleted deletes and adds entries while iterating. For
            // example, with normalizedDir "a/", the marker under "a/x.txt" is replaced by a
            // FILE.DELETED one.
            foreach (var file in _tracker.GlobFiles( pattern ).ToArray()) {
                var normalizedPath = _tracker.ReadAllFileText( file );
                FileDeleted( normalizedPath );
            }

            foreach (var dir in _tracker.GlobFiles( normalizedDir + "**/" + MarkerDirectoryCreated ).ToArray()) {
                // A nested DirectoryDeleted call earlier in this loop may already have removed
                // deeper Created markers that are still in the snapshot.
                if ( _tracker.ContainsFile( dir ) ) {
                    DirectoryDeleted( _tracker.ReadAllFileText( dir ) );
                }
            }
        }

        /// <summary>
        /// True only between FileWritten and any later FileDeleted, including one cascaded from a
        /// parent directory's deletion.
        /// </summary>
        public bool IsFileExplicitlyModified(string relativePath)
        {
            return _tracker.ContainsFile( NormalizeFilename( Path.Combine( relativePath, MarkerFileCreated ) ) );
        }

        public bool IsDirectoryExplicitlyModified(string relativePath)
        {
            return _tracker.ContainsFile( NormalizeFilename( Path.Combine( relativePath, MarkerDirectoryCreated ) ) );
        }

        public bool IsFileExplicitlyDeleted(string relativePath)
        {
            return _tracker.ContainsFile( NormalizeFilename( Path.Combine( relativePath, MarkerFileDeleted ) ) );
        }

        public bool IsDirectoryExplicitlyDeleted(string relativePath)
        {
            return _tracker.ContainsFile( NormalizeFilename( Path.Combine( relativePath, MarkerDirectoryDeleted ) ) );
        }

        public void FileWritten(string relativePath)
        {
            // when a file is written, remove all "Deleted" markers
            RemoveMarker( relativePath, MarkerFileDeleted );
            _tracker.WriteAllFileText( NormalizeFilename( Path.Combine( relativePath, MarkerFileCreated ) ), NormalizeFilename( relativePath ) );
        }

        public void FileDeleted(string relativePath)
        {
            // when a file is deleted, remove all "Created" markers
            RemoveMarker( relativePath, MarkerFileCreated );
            _tracker.WriteAllFileText( NormalizeFilename( Path.Combine( relativePath, MarkerFileDeleted ) ), NormalizeFilename( relativePath ) );
        }

        public List<Deletion> GetDeletions()
        {
            // Directory deletions come first, then file deletions. Files cascaded from a deleted
            // directory are listed individually as well as the directory.
            return _tracker.GlobFiles( "**/**/" + MarkerDirectoryDeleted ).Select( f => new Deletion()
            {
                Path = _tracker.ReadAllFileText( f ).NormalizePath( PathNormalizeMode.AsDirectory,true ).NormalizeToBackslashes(),
                IsDirectory = true
            } ).Concat( _tracker.GlobFiles( "**/**/" + MarkerFileDeleted ).Select( f => new Deletion()
            {
                Path = _tracker.ReadAllFileText( f ).NormalizePath( PathNormalizeMode.AsFile, true ).NormalizeToBackslashes(),
                IsDirectory = false
            } ) ).ToList();
        }

        /// <summary>
        /// _disposed makes repeated Dispose calls harmless.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( !_disposed ) {
                if ( disposing ) {
                    _tracker.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose( true );
        }
    }
}
