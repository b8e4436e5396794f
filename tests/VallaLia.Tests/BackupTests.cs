using System.IO;
using System.Linq;
using System.Threading;
using VallaLia.Helpers;
using Xunit;

namespace VallaLia.Tests
{
    public class BackupTests
    {
        private readonly string _install;

        public BackupTests()
        {
            TestEnvironment.NewFolder();
            VallaLiaHelper.InitConfig();
            _install = TestEnvironment.NewFolder();
            VallaLiaHelper.UpdateInstallDir(_install);
            VallaLiaHelper.UpdateBackupPath(Path.Combine(TestEnvironment.NewFolder(), "Backups"));
        }

        private static readonly string[] ProfileFiles =
        {
            Path.Combine("ClassicUO", "Data", "Profiles", "settings.json"),
            Path.Combine("Desktop", "layout.xml"),
            Path.Combine("Razor", "CUO", "Macros", "mine.macro"),
            Path.Combine("Razor", "CUO", "Profiles", "default.xml"),
            Path.Combine("Razor", "CUO", "Scripts", "heal.razor"),
            Path.Combine("Razor", "OSI", "Macros", "osi.macro"),
            Path.Combine("Razor", "OSI", "Profiles", "osi.xml")
        };

        private DirectoryInfo Backup()
        {
            foreach (var file in ProfileFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_install, file)));
                File.WriteAllText(Path.Combine(_install, file), file);
            }

            BackupHelper.ProcessBackup(false);
            return BackupHelper.GetBackupList().First();
        }

        [Fact]
        public void BackupHoldsEachProfileFileInItsPlace()
        {
            var backup = Backup();

            foreach (var file in ProfileFiles)
                Assert.Equal(file, File.ReadAllText(Path.Combine(backup.FullName, file)));
            Assert.Equal(ProfileFiles.Length, backup.GetFiles("*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void RestoreBringsBackDeletedProfileFiles()
        {
            var backup = Backup();
            File.Delete(Path.Combine(_install, ProfileFiles[0]));
            Directory.Delete(Path.Combine(_install, "Razor", "OSI"), true);
            File.WriteAllText(Path.Combine(_install, ProfileFiles[1]), "changed");

            BackupHelper.ProcessRestore(backup.FullName);

            foreach (var file in ProfileFiles)
                Assert.Equal(file, File.ReadAllText(Path.Combine(_install, file)));
        }

        [Fact]
        public void BackupListShowsTheNewestFirst()
        {
            var first = Backup();
            Thread.Sleep(1100);
            BackupHelper.ProcessBackup(false);

            var backups = BackupHelper.GetBackupList().ToList();

            Assert.Equal(2, backups.Count);
            Assert.Equal(first.Name, backups[1].Name);
            Assert.NotEqual(first.Name, backups[0].Name);
        }
    }
}
