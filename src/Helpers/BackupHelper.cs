/*
 * Backs up and restores the user's profile folders (client data, desktop, and the macros, profiles
 * and scripts of both Razor setups) by copying whole directory trees. ProfileFolders maps each
 * source folder under the install directories to a relative path inside a backup. ProcessBackup
 * copies the sources into a new randomly named subfolder of the backup directory, and
 * ProcessRestore copies the same map in the opposite direction. GetBackupList lists the backups
 * newest first. A failure on one folder is logged and does not stop the remaining folders.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace VallaLia.Helpers
{
    public static class BackupHelper
    {
        /// <summary>
        /// Keys each file by its path relative to the directory's parent, in lowercase, so
        /// C:\X\Data\a.TXT becomes data\a.txt. Dictionary.Add throws if two files produce the same
        /// key or if the key is already present.
        /// </summary>
        private static void AddFilesFromDirectoryToDictionary(Dictionary<string, string> filesDictionary, string pathToDirectory)
        {
            var d = new DirectoryInfo(pathToDirectory);
            var files = d.GetFiles("*.*", SearchOption.AllDirectories);

            foreach (var fileInfo in files)
                filesDictionary.Add(fileInfo.FullName.Replace(d.Parent.FullName + "\\", "").ToLower(), fileInfo.FullName);       
        }

        public static void ProcessBackup(bool fullBackup)
        {
            if (!Directory.Exists(VallaLiaHelper.GetBackupDir()))
                Directory.CreateDirectory(VallaLiaHelper.GetBackupDir());

            fullBackup = false; // Our profile is clientside... howerver Keeping this in case we want to change that and recored server side.
            // Because of the assignment above, this branch runs whatever value the caller passed.
            if (!fullBackup)
            {

                // The folder name is the first 8 hex characters of a new GUID. Backups are
                // therefore told apart by name only, and GetBackupList orders them by write time.
                var backupFolder = VallaLiaHelper.GetBackupDir() + "\\" + System.Guid.NewGuid().ToString().Substring(0, 8);
                if (!Directory.Exists(backupFolder))
                    Directory.CreateDirectory(backupFolder);

                // Each destination is the backup folder plus the mapped relative path, for example
                // <backup>\1a2b3c4d\Razor\OSI\Macros.
                foreach (var profileFolder in ProfileFolders())
                    CopyAll(profileFolder.Key, backupFolder + profileFolder.Value);
            }
        }

        /// <summary>
        /// The profile folders of the install folder, each with its place inside a backup
        /// </summary>
        private static Dictionary<string, string> ProfileFolders()
        {
            // Keys must be unique. The CUO Razor folders and the OSI Razor folders are kept apart
            // in the backup under Razor\CUO and Razor\OSI.
            return new Dictionary<string, string>
            {
                { ClassicUOHelper.GetInstallDir() + "\\Data", "\\ClassicUO\\Data" },
                { VallaLiaHelper.GetInstallDir() + "\\Desktop", "\\Desktop" },
                { VallaLiaHelper.GetInstallDir() + "\\Razor\\CUO\\Macros", "\\Razor\\CUO\\Macros" },
                { VallaLiaHelper.GetInstallDir() + "\\Razor\\CUO\\Profiles", "\\Razor\\CUO\\Profiles" },
                { VallaLiaHelper.GetInstallDir() + "\\Razor\\CUO\\Scripts", "\\Razor\\CUO\\Scripts" },
                { RazorHelper.GetInstallDir() + "\\Macros", "\\Razor\\OSI\\Macros" },
                { RazorHelper.GetInstallDir() + "\\Profiles", "\\Razor\\OSI\\Profiles" }
            };
        }

        /// <summary>
        /// Copies the profile folders of the backup in folder back into the install folder
        /// </summary>
        public static void ProcessRestore(string folder)
        {
            // Uses the same map with source and destination swapped. A mapped folder missing from
            // the backup makes Directory.GetDirectories throw inside CopyAll, where the error is
            // only logged.
            foreach (var profileFolder in ProfileFolders())
                CopyAll(folder + profileFolder.Value, profileFolder.Key);
        }


        public static IOrderedEnumerable<DirectoryInfo> GetBackupList()
        {
            // The backup directory is created here only when the install directory exists;
            // otherwise it must already exist for the listing below.
            if (!Directory.Exists(VallaLiaHelper.GetBackupDir()) && Directory.Exists(VallaLiaHelper.GetInstallDir()))
                Directory.CreateDirectory(VallaLiaHelper.GetBackupDir());

            // Ordered by last write time in UTC, newest first.
            var folderList = new DirectoryInfo(VallaLiaHelper.GetBackupDir()).GetDirectories().OrderByDescending(d => d.LastWriteTimeUtc);
            return folderList;
        }

        /// <summary>
        /// An exception from either step is logged with both paths and then swallowed, so a partial
        /// copy can be left behind.
        /// </summary>
        private static void CopyAll(string source, string destination)
        {
            try
            {
                CreateAllDirectories(source, destination);
                CopyAllFiles(source, destination);
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError("Source: " + source + " - Destination: " + destination);
                LogHelper.LogError(ex);
            }
        }

        private static void CreateAllDirectories(string source, string destination)
        {
            // Now Create all of the directories, the destination itself too
            foreach (var dirPath in Directory.GetDirectories(source, "*", SearchOption.AllDirectories).Append(source))
            {
                // Each destination path comes from replacing source with destination in the path.
                // Appending source makes sure the root itself is created even when it has no
                // subfolders.
                Directory.CreateDirectory(dirPath.Replace(source, destination));
            }
        }

        private static void CopyAllFiles(string source, string destination)
        {
            // Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(source, "*.*", SearchOption.AllDirectories))
            {
                // Overwrite is true, so files with the same name are replaced. Files that exist
                // only at the destination are left in place.
                File.Copy(newPath, newPath.Replace(source, destination), true);
            }
        }
    }
}
