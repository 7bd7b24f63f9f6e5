/*
 * Unpacks a 7-Zip archive with SharpCompress, creating the target folder if it is missing.
 * Directory entries are skipped; each file entry is written under its full relative path,
 * replacing existing files and keeping its stored timestamp.
 */
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives;
using SharpCompress.Common;
using System.IO;
using System.Linq;

namespace GuideMaster
{
    public static class SevenZip
    {
        public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName)
        {
            if (!Directory.Exists(destinationDirectoryName)) Directory.CreateDirectory(destinationDirectoryName);
            using (SevenZipArchive ar = SevenZipArchive.Open(sourceArchiveFileName))
                foreach (SevenZipArchiveEntry entry in ar.Entries.Where(entry => !entry.IsDirectory))
                {
                    var opts = new ExtractionOptions()
                    {
                        ExtractFullPath = true,
                        Overwrite = true,
                        PreserveFileTime = true
                    };
                    entry.WriteToDirectory(destinationDirectoryName, opts);
                }
        }
    }
}
