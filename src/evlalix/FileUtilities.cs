using System;
using System.IO;

namespace CommonMethods
{
    public static class FileUtilities
    {
        /// <summary>
        /// Copies source to destination, replacing an existing destination; File.Copy keeps the
        /// source's last write time, which FileComp and the sync branches compare.
        /// </summary>
        public static void CopyFile(FileInfo source, FileInfo destination)
        {
            File.Copy(source.FullName, destination.FullName, true);
        }
    }
}
