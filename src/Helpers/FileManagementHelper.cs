/*
 * File-system utilities: the MD5 hash of a file as lowercase hex, a recursive file listing,
 * creation of a path's parent folder, and formatting of byte counts in 1024-based units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace VallaLia.Helpers
{
    public static class FileManagementHelper
    {
        
        public static string GetMd5CheckSum(string fullPath)
        {
            var md5CheckSum = string.Empty;
            using (var md5 = MD5.Create())
            { 
                // A missing file returns an empty string rather than throwing.
                if (!File.Exists(fullPath))
                    return md5CheckSum;
                using (var stream = File.OpenRead(fullPath))
                {
                    // BitConverter produces text like "D4-1D-..."; removing the dashes and
                    // lowercasing leaves 32 hex characters.
                    md5CheckSum = BitConverter
                        .ToString(md5.ComputeHash(stream))
                        .Replace("-", string.Empty)
                        .ToLowerInvariant();
                }
            }

            // Return the hash as a lower case, hexadecimal formatted string. 
            return md5CheckSum;
        }


        public static List<string> GetAllFiles(string directory)
        {
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories).ToList();
        }

        public static void CheckDirectory(string path)
        {
            // Works on the folder part of the path, so callers pass a file path. A bare file name
            // has no folder part and does nothing.
            var directoryName = Path.GetDirectoryName(path);
            if (!String.IsNullOrEmpty(directoryName)&& !Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);
        }

        /// <summary>
        /// Picks the largest unit the length reaches and rounds to two decimals. 1536 gives "1.5
        /// KB" and 1023 stays "1023 B". The number is formatted with the current culture's decimal
        /// separator.
        /// </summary>
        public static string GetSizeString(long length)
        {
            long kb = 1024,
                mb = kb * 1024,
                gb = mb * 1024,
                tb = gb * 1024;

            var value = (double)length;
            var suffix = "B";

            if (length >= tb)
            {
                value = Math.Round((double)length / tb, 2);
                suffix = "TB";
            }
            else if (length >= gb)
            {
                value = Math.Round((double)length / gb, 2);
                suffix = "GB";
            }
            else if (length >= mb)
            {
                value = Math.Round((double)length / mb, 2);
                suffix = "MB";
            }
            else if (length >= kb)
            {
                value = Math.Round((double)length / kb, 2);
                suffix = "KB";
            }

            return string.Format("{0} {1}",value, suffix);
        }
       
        

    }
}
