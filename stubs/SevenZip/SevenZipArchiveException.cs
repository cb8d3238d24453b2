// Stand-in for SevenZipSharp's SevenZipArchiveException, thrown by the SharpCompress-based SevenZipExtractor.
using System;

namespace SevenZip {
    public class SevenZipArchiveException : Exception {
        public SevenZipArchiveException( string message, Exception innerException ) : base( message, innerException ) {
        }
    }
}
