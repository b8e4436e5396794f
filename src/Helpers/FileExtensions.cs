/*
 * Lazily walks a directory tree depth first. At each level it yields the folder's files first,
 * then each subfolder followed immediately by everything inside that subfolder.
 */
using System.Collections.Generic;
using System.IO;

namespace VallaLia.Helpers
{
    public static class FileExtensions
    {
        /// <summary>
        /// Nothing is read from disk until enumeration starts, and each level calls GetFiles and
        /// GetDirectories only when the iterator reaches it.
        /// </summary>
        public static IEnumerable<FileSystemInfo> AllFilesAndFolders(this DirectoryInfo dir)
        {
            // Return all the files

            foreach (var fi in dir.GetFiles())
            {
                yield return fi;
            }

            //Process each directory
            foreach (var d in dir.GetDirectories())
            {

                yield return d;

                // Walk these directories recursively!
                foreach (var fsi in d.AllFilesAndFolders())
                {
                    yield return fsi;
                }
            }

        }
    }
}
