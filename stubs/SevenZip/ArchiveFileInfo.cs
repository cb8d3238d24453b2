// Stand-in for SevenZipSharp's ArchiveFileInfo: one entry of an archive read by SharpCompress.
namespace SevenZip {
    public class ArchiveFileInfo {
        public ArchiveFileInfo( int index, string fileName, bool isDirectory ) {
            Index = index;
            FileName = fileName;
            IsDirectory = isDirectory;
        }

        public int Index { get; }
        public string FileName { get; }
        public bool IsDirectory { get; }
    }
}
