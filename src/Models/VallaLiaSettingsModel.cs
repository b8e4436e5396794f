using System.Collections.Generic;
using System.IO;
using VallaLia.Helpers;

namespace VallaLia.Models
{
    /// <summary>
    /// The launcher's settings, saved as launchersettings.json. A new instance is the default config.
    /// </summary>
    public class VallaLiaSettingsModel
    {
        public string DORTEVELDataDir { get; set; } = Path.Combine(VallaLiaHelper.GetConfigFilePath(), "UORenaissance");
        public string BackupDir { get; set; } = Path.Combine(VallaLiaHelper.GetConfigFilePath(), "Backups");

        /// <summary>
        /// 0 = nothing, 1 = minimize, 2 = close when the game starts
        /// </summary>
        public int LauncherAction { get; set; }

        /// <summary>
        /// 0 = main, 1 = beta
        /// </summary>
        public int Release { get; set; }
        public bool OpenMultiple { get; set; }
        public int BypassZip { get; set; }
        public List<DortevelAccount> Accounts { get; set; } = new List<DortevelAccount>();
        public bool ContinuousMusic { get; set; }
        public bool DisableMusic { get; set; }
        public bool UseClassicUO { get; set; } = true;
    }
}
