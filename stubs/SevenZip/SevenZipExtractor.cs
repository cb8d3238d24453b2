// Stand-in for SevenZipSharp's SevenZipExtractor: hands the archive work on to SharpCompress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Readers;

namespace SevenZip {
    public class SevenZipExtractor : IDisposable {
        private readonly Stream archiveStream;
        private readonly string password;
        private IArchive archive;
        private List<IArchiveEntry> entries;

        public SevenZipExtractor( string archiveFile ) : this( archiveFile, null ) {
        }

        public SevenZipExtractor( string archiveFile, string password ) : this( new MemoryStream( File.ReadAllBytes( archiveFile ) ), password ) {
        }

        public SevenZipExtractor( Stream archiveStream ) : this( archiveStream, null ) {
        }

        public SevenZipExtractor( Stream archiveStream, string password ) {
            this.archiveStream = archiveStream;
            this.password = password;
        }

        // Opened on first use, so that Check() can report an archive that can't be opened.
        private List<IArchiveEntry> GetEntries() {
            if( entries == null ) {
                try {
                    archiveStream.Position = 0;
                    archive = ArchiveFactory.Open( archiveStream, new ReaderOptions { Password = password, LeaveStreamOpen = true } );
                    entries = archive.Entries.ToList();
                } catch( Exception e ) {
                    throw new SevenZipArchiveException( e.Message, e );
                }
            }
            return entries;
        }

        public IReadOnlyList<ArchiveFileInfo> ArchiveFileData {
            get { return GetEntries().Select( ( entry, index ) => new ArchiveFileInfo( index, entry.Key, entry.IsDirectory ) ).ToList(); }
        }

        public void ExtractFile( int index, Stream stream ) {
            IArchiveEntry entry = GetEntries()[index];
            try {
                using( Stream entryStream = entry.OpenEntryStream() )
                    entryStream.CopyTo( stream );
            } catch( Exception e ) {
                throw new SevenZipArchiveException( e.Message, e );
            }
        }

        public bool Check() {
            try {
                foreach( ArchiveFileInfo file in ArchiveFileData )
                    if( !file.IsDirectory )
                        ExtractFile( file.Index, Stream.Null );
                return true;
            } catch( SevenZipArchiveException ) {
                return false;
            }
        }

        public void Dispose() {
            archive?.Dispose();
        }
    }
}
