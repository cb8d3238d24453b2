// Stand-in for SevenZipSharp's SevenZipBase: nothing native is loaded, SharpCompress does the archive work.
namespace SevenZip {
    public class SevenZipBase {
        internal static string LibraryPath { get; private set; }

        public static void SetLibraryPath( string libraryPath ) {
            LibraryPath = libraryPath;
        }
    }
}
