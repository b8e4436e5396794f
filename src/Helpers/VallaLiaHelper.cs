/*
 * Holds the launcher's settings in a static VallaLiaSettingsModel and stores them as JSON in
 * launchersettings.json, in the VallaLia folder of the roaming application data. InitConfig writes
 * a default file when none exists or the file is empty, then loads it. LoadConfig falls back to
 * defaults, and saves them, when the file cannot be read or parsed. Each Update method changes one
 * field and rewrites the whole file, while the getters read the copy in memory. DisableRazor and
 * UseCustomGumps live only in memory and are never saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using VallaLia.Models;

namespace VallaLia.Helpers
{
    public static class VallaLiaHelper
    {
        public static bool DisableRazor { get; set; }
        public static bool UseCustomGumps { get; set; }
        /// <summary>
        /// Until InitConfig runs, the getters see a default-constructed model.
        /// </summary>
        private static VallaLiaSettingsModel _appConfig = new VallaLiaSettingsModel();

        public static string GetInstallDir()
        {
            return _appConfig.DORTEVELDataDir;
        }
        
        public static void UpdateInstallDir(string path)
        {
            _appConfig.DORTEVELDataDir = path;
            SaveConfig();
        }

        public static string GetMusicDir() 
        {
            return Path.Combine(GetInstallDir(), "music");
        }

        public static string GetBackupDir()
        {
            return _appConfig.BackupDir;
        }

        public static void UpdateBackupPath(string path)
        {
            _appConfig.BackupDir = path;
            SaveConfig();
        }


        public static void InitConfig()
        {
            // An empty file counts as missing and is replaced by a saved default before it is
            // loaded.
            if (!File.Exists(ConfigFile()) || new FileInfo(ConfigFile()).Length == 0)
            {
                _appConfig = new VallaLiaSettingsModel();
                SaveConfig();
            }

            LoadConfig();
        }

        public static string GetConfigFilePath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaLia");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public static string ConfigFile()
        {
            return Path.Combine(GetConfigFilePath(), "launchersettings.json");
        }

        public static void SaveConfig()
        {
            File.WriteAllText(ConfigFile(), JsonConvert.SerializeObject(_appConfig), Encoding.UTF8);
        }

        public static void LoadConfig()
        {
            try
            {
                _appConfig = JsonConvert.DeserializeObject<VallaLiaSettingsModel>(File.ReadAllText(ConfigFile()));
                // A null result, as deserializing blank text gives, is sent to the
                // default-restoring catch by throwing.
                if (_appConfig == null)
                {
                    throw new Exception("After reading json file, appConfig still null");
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Error loading config, creating default", ex);
                _appConfig = new VallaLiaSettingsModel();
                SaveConfig();
            }
        }

        /// <summary>
        /// The install counts as present only if the folder tree holds at least 10 files; 9 files
        /// returns false.
        /// </summary>
        public static bool IsInstalled()
        {
            if (!Directory.Exists(VallaLiaHelper.GetInstallDir()))
                return false;

            // Lists the entire tree on every call just to count the files.
            if (FileManagementHelper.GetAllFiles(VallaLiaHelper.GetInstallDir()).Count < 10)
                return false;

            return true;
        }

        public static void UpdateLauncherAction(int action)
        {
            _appConfig.LauncherAction = action;
            SaveConfig();
        }
        public static int GetLauncherAction()
        {
            return _appConfig.LauncherAction;
        }
      
        public static void UpdateRelease(int release)
        {
            _appConfig.Release = release;
            SaveConfig();
        }

        /// <summary>
        /// Returns 0==stable
        /// Returns 1==beta
        /// </summary>
        /// <returns></returns>
        public static bool UseBeta()
        {
            // Any Release value other than 1 counts as stable.
            return _appConfig.Release == 1;
        }

        public static void UpdateOpenMultiple(bool openMulti)
        {
            _appConfig.OpenMultiple = openMulti;
            SaveConfig();
        }
        public static bool OpenMultipleClients()
        {
            return _appConfig.OpenMultiple;
        }

        /// <summary>
        /// Only a value of 1 returns true.
        /// </summary>
        public static bool BypassZip()
        {
            //ignore bypassZip = 2
            return _appConfig.BypassZip == 1;
        }
        public static List<DortevelAccount> GetAccounts()
        {
            if(_appConfig.Accounts == null) { _appConfig.Accounts = new List<DortevelAccount>(); } // We setup a new list if for some reason it is Null
            return _appConfig.Accounts;
        }
        /// <summary>
        /// Unlike GetAccounts, this method does not create the list, so Accounts must already be
        /// non-null.
        /// </summary>
        public static void AddAccount(DortevelAccount newAccount)
        {
            _appConfig.Accounts.Add(newAccount);
            SaveConfig();
        }
        public static void RemoveAccount(int index)
        {
            // An index out of range makes RemoveAt throw before anything is saved.
            _appConfig.Accounts.RemoveAt(index);
            SaveConfig();
        }

        public static string GetDortevelVersion()
        {
            try
            {
                var uorversionpath = Path.Combine(GetInstallDir(), "uorversion.txt");
                if (File.Exists(uorversionpath))
                {
                    var uorversion = File.ReadAllText(uorversionpath);
                    return String.IsNullOrEmpty(uorversion) ? "0.0.0.0" : uorversion;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message);
            }
            return "0.0.0.0";
        }

        public static string GetLauncherVersion()
        {
           // Reads the launcher's assembly version, the same value the about window shows.
           return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static void UpdateContinuousMusic(bool continuous)
        {
            _appConfig.ContinuousMusic = continuous;
            SaveConfig();
        }

        public static bool IsMusicContinuous()
        {
            return _appConfig.ContinuousMusic;
        }

        public static void UpdateDisableMusic(bool disable)
        {
            _appConfig.DisableMusic = disable;
            SaveConfig();
        }

        public static bool IsMusicDisabled()
        {
            return _appConfig.DisableMusic;
        }

        public static void UpdateUseClassicUO(bool useClassic)
        {
            _appConfig.UseClassicUO = useClassic;
            SaveConfig();
        }
        public static bool UseClassicUO()
        {
            return _appConfig.UseClassicUO;
        }
    }
}
