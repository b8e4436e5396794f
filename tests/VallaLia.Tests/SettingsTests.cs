/*
 * Checks that VallaLiaHelper settings survive a save and reload, that an unreadable config file is
 * replaced by defaults, that accounts are stored and removed by index, and that ClassicUOHelper
 * builds its launch arguments from the server, the account and the DisableRazor flag. All tests
 * share the helpers' static state and one config file under the test root. The constructor
 * therefore runs first for each test to set up a config.
 */
using System.IO;
using VallaLia.Helpers;
using VallaLia.Models;
using Xunit;

namespace VallaLia.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            // The returned folder is discarded; the call runs TestEnvironment's static
            // constructor, which points XDG_CONFIG_HOME at the test root before InitConfig reads
            // it.
            TestEnvironment.NewFolder();
            VallaLiaHelper.InitConfig();
        }

        [Fact]
        public void SavedSettingsComeBackAfterLoadConfig()
        {
            var install = TestEnvironment.NewFolder();
            var backup = TestEnvironment.NewFolder();
            VallaLiaHelper.UpdateInstallDir(install);
            VallaLiaHelper.UpdateBackupPath(backup);
            VallaLiaHelper.UpdateLauncherAction(2);
            VallaLiaHelper.UpdateRelease(1);
            VallaLiaHelper.UpdateOpenMultiple(true);
            VallaLiaHelper.UpdateContinuousMusic(true);
            VallaLiaHelper.UpdateDisableMusic(true);
            VallaLiaHelper.UpdateUseClassicUO(false);
            // The test relies on each Update call writing the config file, so this snapshot holds
            // every value set above.
            var saved = File.ReadAllText(VallaLiaHelper.ConfigFile());

            // Other values are saved over it, then the first file is put back and read.
            VallaLiaHelper.UpdateInstallDir(backup);
            VallaLiaHelper.UpdateLauncherAction(0);
            VallaLiaHelper.UpdateUseClassicUO(true);
            File.WriteAllText(VallaLiaHelper.ConfigFile(), saved);
            VallaLiaHelper.LoadConfig();

            Assert.Equal(install, VallaLiaHelper.GetInstallDir());
            Assert.Equal(backup, VallaLiaHelper.GetBackupDir());
            // The music folder is not set on its own here; it is expected under the install folder
            // as "music".
            Assert.Equal(Path.Combine(install, "music"), VallaLiaHelper.GetMusicDir());
            Assert.Equal(2, VallaLiaHelper.GetLauncherAction());
            // UpdateRelease(1) is expected to come back as the beta choice.
            Assert.True(VallaLiaHelper.UseBeta());
            Assert.True(VallaLiaHelper.OpenMultipleClients());
            Assert.True(VallaLiaHelper.IsMusicContinuous());
            Assert.True(VallaLiaHelper.IsMusicDisabled());
            Assert.False(VallaLiaHelper.UseClassicUO());
        }

        [Fact]
        public void UnreadableConfigFallsBackToTheDefault()
        {
            VallaLiaHelper.UpdateUseClassicUO(false);
            VallaLiaHelper.AddAccount(new DortevelAccount { Username = "someone" });
            // The accounts and flag set above are now only in memory, and the file on disk cannot
            // be parsed.
            File.WriteAllText(VallaLiaHelper.ConfigFile(), "{ not json");

            VallaLiaHelper.LoadConfig();

            Assert.True(VallaLiaHelper.UseClassicUO());
            Assert.Empty(VallaLiaHelper.GetAccounts());
            // StartsWith takes the expected prefix first, so the default install and backup
            // folders must both lie under the config file path.
            Assert.StartsWith(VallaLiaHelper.GetConfigFilePath(), VallaLiaHelper.GetInstallDir());
            Assert.StartsWith(VallaLiaHelper.GetConfigFilePath(), VallaLiaHelper.GetBackupDir());
            Assert.NotEqual(VallaLiaHelper.GetInstallDir(), VallaLiaHelper.GetBackupDir());
            // The default is saved in place of the unreadable file.
            Assert.Contains("\"UseClassicUO\":true", File.ReadAllText(VallaLiaHelper.ConfigFile()));
        }

        [Fact]
        public void AddedAccountKeepsItsEncryptedPasswordAndRemoveTakesTheOneAtItsIndex()
        {
            // The config file lives under the shared root and outlasts earlier tests, so it is
            // deleted to make the count of two below hold.
            File.Delete(VallaLiaHelper.ConfigFile());
            VallaLiaHelper.InitConfig();
            VallaLiaHelper.AddAccount(new DortevelAccount { Username = "first", EncPassword = ClassicUOHelper.Encrypt("secret pass") });
            VallaLiaHelper.AddAccount(new DortevelAccount { Username = "second", EncPassword = string.Empty });

            VallaLiaHelper.LoadConfig();
            var accounts = VallaLiaHelper.GetAccounts();

            Assert.Equal(2, accounts.Count);
            Assert.NotEqual("secret pass", accounts[0].EncPassword);
            // The stored value stays encrypted through save and load, and decrypting it gives back
            // the original text.
            Assert.Equal("secret pass", ClassicUOHelper.Decrypt(accounts[0].EncPassword));

            VallaLiaHelper.RemoveAccount(0);
            // Reloading proves the removal at index 0 was written to disk, leaving only "second".
            VallaLiaHelper.LoadConfig();

            Assert.Equal("second", Assert.Single(VallaLiaHelper.GetAccounts()).Username);
        }

        [Fact]
        public void ClassicUOArgumentsNameServerAccountAndRazorUnlessDisabled()
        {
            var install = TestEnvironment.NewFolder();
            VallaLiaHelper.UpdateInstallDir(install);
            var server = new LoginServer { Name = "Main", Host = "login.test", Port = 2593 };
            var account = new DortevelAccount { Username = "player", EncPassword = ClassicUOHelper.Encrypt("pw") };

            VallaLiaHelper.DisableRazor = false;
            var withRazor = ClassicUOHelper.GetClassicUOArgs(server, account, "4");
            VallaLiaHelper.DisableRazor = true;
            var withoutRazor = ClassicUOHelper.GetClassicUOArgs(server, account, "4");
            // DisableRazor is static, so it is reset to keep later tests on the default.
            VallaLiaHelper.DisableRazor = false;

            Assert.Contains($"-uopath \"{install}\"", withRazor);
            Assert.Contains("-ip \"login.test\" -port \"2593\"", withRazor);
            Assert.Contains("-username \"player\"", withRazor);
            Assert.Contains($"-password_enc \"{account.EncPassword}\"", withRazor);
            Assert.Contains("-force_driver \"4\"", withRazor);
            // With Razor enabled, the plugin path is built from the install folder as
            // Razor/CUO/Razor.exe.
            Assert.Contains($"-plugins \"{Path.Combine(install, "Razor", "CUO", "Razor.exe")}\"", withRazor);
            Assert.DoesNotContain("-plugins", withoutRazor);
            Assert.Contains("-ip \"login.test\"", withoutRazor);
        }
    }
}
