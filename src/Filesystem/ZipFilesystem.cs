/*
 * Presents a ZipArchive as a relative filesystem whose paths are entry names, compared ignoring
 * case with forward slashes. Directories exist only as prefixes of entry names. Writes replace an
 * entry by deleting and re-creating it, which needs Update mode. The stream-only constructor opens
 * the archive read-only. Globs use DotNet.Globbing with case-insensitive evaluation. Disposing
 * closes the archive and, unless leaveStreamOpen was set, its stream.
 */
using deploylib.Common;
using DotNet.Globbing;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace deploylib.Filesystem
{
    public class ZipFilesystem : IRelativeFilesystem, IDisposable
    {
        /// <summary>
        /// Assigned only by the stream constructors. An instance made with the parameterless
        /// constructor has no archive, so none of its file members can run.
        /// </summary>
        private readonly ZipArchive _archive;
        private bool _disposed;

        public string Root { get; set; }

        /// <summary>
        /// Case-insensitive evaluation keeps glob matching consistent with GetEntryCaseInsensitive.
        /// </summary>
        private readonly GlobOptions _globOptions = new GlobOptions()
        {
            Evaluation = new EvaluationOptions()
            {
                CaseInsensitive = true
            }
        };

        public ZipFilesystem()
        {
            this.Root = string.Empty;
        }

        public ZipFilesystem( Stream stream ) : this()
        {
            // ZipArchive's default mode is Read, so writes and deletes through this instance throw
            // NotSupportedException.
            _archive = new System.IO.Compression.ZipArchive( stream );
        }

        public ZipFilesystem( Stream stream, ZipArchiveMode mode, bool leaveStreamOpen = false ) : this()
        {
            _archive = new System.IO.Compression.ZipArchive( stream, mode, leaveStreamOpen );
        }

        public Stream OpenFile(string relativePath)
        {
            if ( relativePath.IsNullOrEmpty() ) {
                throw new ArgumentNullException( "relativePath" );
            }

            var entry = _archive.GetEntryCaseInsensitive( relativePath );

            if ( entry == null ) {
                throw new ArgumentException( "File " + relativePath + " does not exist", "relativePath" );
            }

            // The caller must dispose the returned entry stream.
            return entry.Open();
        }

        public string CreateAbsolutePath(string relativePath)
        {
            // Entry names already are relative paths, so both conversions return their input
            // unchanged.
            return relativePath;
        }

        public string CreateRelativePath(string absolutePath)
        {
            return absolutePath;
        }

        public void CreateDirectory(string relativePath)
        {
            // just assume this exists for now, we cannot have directories in zip archives
        }

        public bool ContainsDirectory(string relativePath)
        {
            // Because CreateDirectory stores nothing, a directory counts as present only once some
            // entry lies beneath it.
            return GetFilesInDirectory( relativePath ).Any();
        }

        public bool ContainsFile(string relativePath)
        {
            // Applies the same comparison as GetEntryCaseInsensitive and returns only a yes or no.
            return _archive.Entries.Any( e => e.FullName.Equals( relativePath.NormalizeToForwardSlashes(), StringComparison.OrdinalIgnoreCase ) );
        }

        public void CopyFile(string source, string destination)
        {
            var entry = _archive.GetEntryCaseInsensitive( source );
            if (entry == null) {
                throw new ArgumentException( "File " + source + " does not exist in archive" );
            }

            // Entries can't be listed in Create mode, so the replacement check runs only in other
            // modes. In Create mode a repeated name adds a second entry.
            if ( _archive.Mode != ZipArchiveMode.Create && ContainsFile( destination ) ) {
                DeleteFile( destination );
            }

            var outEntry = _archive.CreateEntry( destination.NormalizeToForwardSlashes() );
            using (var writer = outEntry.Open()) {
                using (var reader = entry.Open()) {
                    reader.CopyTo( writer );
                }
            }
        }

        public void DeleteFile(string relativePath)
        {
            // Does nothing for a missing entry, so callers may delete without checking first.
            var file = _archive.GetEntryCaseInsensitive( relativePath );

            if ( file != null ) {
                file.Delete();
            }
        }

        public IEnumerable<string> GlobFiles( string pattern )
        {
            var glob = Glob.Parse( pattern, _globOptions );

            // Matches against the raw entry name but returns it with forward slashes, the form the
            // other members accept.
            return _archive.Entries.Where( f => glob.IsMatch( f.FullName ) )
                .Select( f => f.FullName.NormalizeToForwardSlashes() );
        }

        private IEnumerable<ZipArchiveEntry> GetFilesInDirectory(string relativePath)
        {
            // Matches entries at any depth beneath the directory, and never the directory prefix
            // alone.
            var pattern = relativePath.NormalizePath( PathNormalizeMode.AsDirectory, false ).NormalizeToForwardSlashes() + "/**/**";
            var glob = Glob.Parse( pattern, _globOptions );

            return _archive.Entries.Where( e => glob.IsMatch( e.FullName ) );
        }

        public string ReadAllFileText(string relativePath)
        {
            var entry = _archive.GetEntryCaseInsensitive( relativePath );
            if ( entry == null ) {
                throw new ArgumentException( "Cannot read all text of file " + relativePath + " inside archive: No such file" );
            }

            // StreamReader decodes as UTF-8 by default, matching what WriteAllFileText writes.
            using (var reader = new StreamReader( entry.Open() ) ) {
                return reader.ReadToEnd();
            }
        }

        public byte[] ReadAllFileBytes(string relativePath)
        {
            var entry = _archive.GetEntryCaseInsensitive( relativePath );
            if (entry == null) {
                throw new ArgumentException( "Cannot read all bytes of file " + relativePath + " inside archive: No such file" );
            }

            using (var reader = entry.Open()) {
                using (var memoryStream = new MemoryStream()) {
                    // The entry stream is copied into memory rather than read by length.
                    reader.CopyTo( memoryStream );
                    return memoryStream.ToArray();
                }
            }
        }

        public void WriteAllFileBytes(string relativePath, byte[] bytes)
        {
            // Normalizing first means the existence check and the new entry both use the
            // forward-slash name.
            relativePath = relativePath.NormalizeToForwardSlashes();

            // if it's not in create mode, and the file already exists
            if (_archive.Mode != ZipArchiveMode.Create && ContainsFile(relativePath) ) {
                // we cannot overwrite an existing zip file entry, so we need to remove it before writing a new one
                DeleteFile( relativePath );
            }

            using (var writer = _archive.CreateEntry( relativePath ).Open()) {
                using (var reader = new MemoryStream( bytes )) {
                    reader.CopyTo( writer );
                }
            }
        }

        public void WriteAllFileText(string relativePath, string text)
        {
            relativePath = relativePath.NormalizeToForwardSlashes();

            // if it's not in create mode, and the file already exists
            if ( _archive.Mode != ZipArchiveMode.Create && ContainsFile( relativePath ) ) {
                // we cannot overwrite an existing zip file entry, so we need to remove it before writing a new one
                DeleteFile( relativePath );
            }

            // Disposing the writer flushes the text and closes the entry stream before any other
            // entry is opened.
            using (var writer = new StreamWriter( _archive.CreateEntry( relativePath ).Open(), Utf8.WithoutBom )) {
                writer.Write( text );
            }
        }

        public DateTime GetLastWriteTimeUtc(string relativePath)
        {
            var entry = _archive.GetEntryCaseInsensitive( relativePath );
            if ( entry == null ) {
                throw new ArgumentException( "Cannot obtain write time of " + relativePath + " inside archive: No such file" );
            }

            // according to https://stackoverflow.com/questions/27450973/in-which-cases-c-sharp-ziparchiveentry-has-invalid-lastwritetime
            // a default value will be set to 1/1/1980 if no write time was saved, so we detect this and return 
            // DateTime.MinValue instead
            if ( entry.LastWriteTime.Year == 1980 ) {
                // Any 1980 timestamp maps here, not only the default. A genuine write time of
                // 1980-06-01 is also reported as DateTime.MinValue.
                return DateTime.MinValue;
            }
            // LastWriteTime carries an offset, and UtcDateTime converts it so results compare
            // consistently with file system UTC times.
            return entry.LastWriteTime.UtcDateTime;
        }

        public void DeleteDirectory(string relativePath)
        {
            // Snapshotted because deleting entries changes the Entries collection during
            // enumeration.
            foreach (var entry in GetFilesInDirectory(relativePath).ToArray()) {
                entry.Delete();
            }
        }

        public void MoveFile(string relativePath, string relativeDestination)
        {
            // Not atomic. The copy must finish before the source is removed, and an exception
            // during the copy leaves the source in place.
            CopyFile( relativePath, relativeDestination );
            DeleteFile( relativePath );
        }

        /// <summary>
        /// _disposed makes repeated Dispose calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed) {
                if (disposing) {
                    _archive.Dispose();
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
