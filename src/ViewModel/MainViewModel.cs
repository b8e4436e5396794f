/*
 * Drives the launcher's main window through one view model. It fetches a JSON payload listing
 * servers, news, versions and client files, compares that payload with the local install, and then
 * installs, updates, backs up, patches or starts the game client. The constructor runs a fixed
 * order: logging and config, then InitCommands (which creates every bound collection), then the
 * install and backup paths, then UpdatePayload and the lists built from it, and finally short
 * timers that post the install or update notice. Long jobs (install or update, backup, restore,
 * art and gump mods) run on BackgroundWorker threads and report through bound properties and
 * AddToStatus. Install and update share PerformUpdate, which rebuilds FilesToUpdate by MD5
 * comparison, and DownloadFiles, which downloads that list and then clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.WindowsAPICodePack.Dialogs;
using VallaLia.Helpers;
using VallaLia.Models;
using Ultima;

namespace VallaLia.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Vars

        //Urls, names, paths, settings, etc
        public List<string> DORTEVELUpdateUrls;
        /// <summary>
        /// Base download addresses, indexed by the payload's Config.ClientSource. DownloadFiles
        /// swaps the "/client" segment for "/beta" when SelectedRelease is 1.
        /// </summary>
        public List<string> DORTEVELResourceUrls;

        /// <summary>
        /// Static field that UpdatePayload sets to a fresh DortevelModel; the payload itself is
        /// read through DortevelModel.DortevelPayload throughout this class.
        /// </summary>
        static DortevelModel _dortevelModel;
        /// <summary>
        /// MahApps dialog coordinator passed to the constructor; every dialog action shows its
        /// dialog with this view model as the context.
        /// </summary>
        private readonly IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// News gallery timer. It is created inside the constructor's try block, so it stays null
        /// if anything before it there throws.
        /// </summary>
        private readonly DispatcherTimer _dispatch;

        /// <summary>
        /// Backing fields for the SimpleCommand properties in the Advanced Settings Dialogs region;
        /// each command is built on first read and reused after that.
        /// </summary>
        private ICommand _showAdvancedTabCmd;
        private ICommand _showNewAccountDialogCommand;
        private ICommand _showInstallDialogCommand;
        private ICommand _showUpdateDialogCommand;
        private ICommand _showApplyModsCommand;

        #endregion

        #region Properties

        //Commands
        public RelayCommand InstallUpdateCommand { get; set; }
        /// <summary>
        /// Set once in InitCommands. Their setters raise no PropertyChanged, so replacing a command
        /// later would not reach bindings that already exist.
        /// </summary>
        public RelayCommand PlayDortevelCommand { get; set; }
        public RelayCommand SetDortevelPathCommand { get; set; }
        public RelayCommand SetBackupPathCommand { get; set; }
        public RelayCommand PerformBackupCommand { get; set; }
        public RelayCommand PerformRestoreCommand { get; set; }
        public RelayCommand MyDORTEVELCommand { get; set; }
        public RelayCommand WebsiteCommand { get; set; }
        public RelayCommand TutorialCommand { get; set; }
        public RelayCommand ForumsCommand { get; set; }
        public RelayCommand DiscordCommand { get; set; }
        public RelayCommand OptionsCommand { get; set; }
        public RelayCommand LogsCommand { get; set; }
        public RelayCommand CleanupCommand { get; set; }
        public RelayCommand ReleaseNotesCommand { get; set; }
        public RelayCommand NewsGalleryCommand { get; set; }
        public RelayCommand OpenBackupFolderCommand { get; set; }
        public RelayCommand AddAccountCommand { get; set; }
        public RelayCommand RemoveAccountCommand { get; set; }
        public RelayCommand ApplyMods { get; set; }
        public RelayCommand EnableMaps { get; set; }

        //UO Options
        private bool _useClassicUO;

        /// <summary>
        /// UseClassicUO and UseOSI are kept opposite by InitCommands and DoPlayDortevel;
        /// DoPlayDortevel branches on UseClassicUO alone and saves it.
        /// </summary>
        public bool UseClassicUO
        {
            get => _useClassicUO;
            set
            {
                _useClassicUO = value;
                RaisePropertyChanged(nameof(UseClassicUO));
            }
        }

        private bool _useOSI;

        public bool UseOSI
        {
            get => _useOSI;
            set
            {
                _useOSI = value;
                RaisePropertyChanged(nameof(UseOSI));
            }
        }

        private bool _closeOnEnter;

        /// <summary>
        /// Startup action flags. InitCommands sets exactly one of CloseOnEnter, MinimizeOnEnter or
        /// NothingOnEnter from the stored launcher action (2, 1, anything else), and DoPlayDortevel
        /// writes the choice back and acts on it.
        /// </summary>
        public bool CloseOnEnter
        {
            get => _closeOnEnter;
            set
            {
                _closeOnEnter = value;
                RaisePropertyChanged(nameof(CloseOnEnter));
            }
        }

        private bool _minimizeOnEnter;

        public bool MinimizeOnEnter
        {
            get => _minimizeOnEnter;
            set
            {
                _minimizeOnEnter = value;
                RaisePropertyChanged(nameof(MinimizeOnEnter));
            }
        }

        private bool _nothingOnEnter;

        public bool NothingOnEnter
        {
            get => _nothingOnEnter;
            set
            {
                _nothingOnEnter = value;
                RaisePropertyChanged(nameof(NothingOnEnter));
            }
        }

        /// <summary>
        /// Plain auto properties that raise no PropertyChanged, so values set from code are not
        /// pushed to the view. OpenMultipleClients is loaded from settings in InitCommands;
        /// DisableRazor is copied to VallaLiaHelper only in the UseClassicUO branch of
        /// DoPlayDortevel.
        /// </summary>
        public bool OpenMultipleClients { get; set; }
        public bool DisableRazor { get; set; }
        public bool DisableMusic { get; set; }

        public string WelcomeMessage
        {
            get; set;

        }


        /// <summary>
        /// Server names in payload order, so SelectedDORTEVELServer also serves as an index into
        /// Config.LoginServers in DoPlayDortevel.
        /// </summary>
        public ObservableCollection<string> DORTEVELServers { get; set; }
        /// <summary>
        /// Usernames in the order VallaLiaHelper.GetAccounts returns them. LoadAccountsList keeps
        /// that order, so SelectedDORTEVELAccount can index the accounts list directly.
        /// </summary>
        public ObservableCollection<string> DORTEVELAccounts { get; set; }

        /// <summary>
        /// Filled with "Main" then "Beta", which matches SelectedRelease values 0 and 1.
        /// </summary>
        public ObservableCollection<string> Releases { get; set; }

        /// <summary>
        /// Holds display strings of the form "&lt;name&gt; - &lt;time&gt;"; SelectedBackupFolder
        /// treats the text before the first space as the folder name.
        /// </summary>
        public ObservableCollection<string> BackupList { get; set; }

        /// <summary>
        /// Mod selections read by ApplySelectedMods. Some form either-or chains there, where the
        /// first true flag in the chain wins; the others are patched on their own.
        /// </summary>
        public bool ArtBetterRegs { get; set; }
        public bool ArtBoatSails { get; set; }
        public bool ArtGemsJewelry { get; set; }
        public bool ArtLargeRegs { get; set; }
        public bool ArtIoloRegs { get; set; }
        public bool ArtTools { get; set; }
        public bool GumpBrighterBags { get; set; }
        public bool ColoredSpellIcons1 { get; set; }
        public bool ColoredSpellIcons2 { get; set; }
        public bool ColoredSpellIcons3 { get; set; }
        public bool GumpPepperSpellIcons { get; set; }
        public bool GumpGreenBags { get; set; }
        public bool GumpIoloBags { get; set; }
        public bool GumpTradeWindow { get; set; }
        /// <summary>
        /// Passed straight to BackupHelper.ProcessBackup; in this class it only changes the status
        /// message.
        /// </summary>
        public bool CreateFullZipBackup { get; set; }
        //Display settings
        private Visibility _tabVisibility;

        /// <summary>
        /// Visibility of the advanced tab. It starts collapsed and is then set by the answer check
        /// in ShowAdvancedQuestion.
        /// </summary>
        public Visibility TabVisibility
        {
            get => _tabVisibility;
            set
            {
                _tabVisibility = value;
                RaisePropertyChanged(nameof(TabVisibility));
            }
        }

        private Visibility _progressBarIndeterminateVisibility;

        /// <summary>
        /// Shown while the backup, restore or mod workers run; their completion handlers collapse
        /// it again.
        /// </summary>
        public Visibility ProgressBarIndeterminateVisibility
        {
            get => _progressBarIndeterminateVisibility;
            set
            {
                _progressBarIndeterminateVisibility = value;
                RaisePropertyChanged(nameof(ProgressBarIndeterminateVisibility));
            }
        }

        private Visibility _releaseNotesVisibility;

        public Visibility ReleaseNotesVisibility
        {
            get => _releaseNotesVisibility;
            set
            {
                _releaseNotesVisibility = value;
                RaisePropertyChanged(nameof(ReleaseNotesVisibility));
            }
        }


        //Updating
        public ObservableCollection<DortevelFile> FilesToUpdate { get; set; }
        /// <summary>
        /// When true, ShowUpdateMessage skips the confirmation dialog and acts as if Yes had been
        /// chosen. It is set before the re-check it starts and cleared after the download that
        /// follows.
        /// </summary>
        private bool _suppressUpdateDialog;

        #endregion

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(IDialogCoordinator dialogCoordinator)
        {
            //Init logging
            LogHelper.InitLogging();

            WelcomeMessage = "Thank you for downloading UO:Renaissance.\n\nBefore you begin, you can select which client you'd like to use.";
            

            _dialogCoordinator = dialogCoordinator;

            //Urls, settings, options, etc.
            DORTEVELResourceUrls = new List<string>() { "https://www.shard-host.example/downloads/launcher/client", "https://files.shard-host.example/client", "https://cdn.shard-host.example/client" };
            // Payload sources. UpdatePayload tries index 0 first and falls back to index 1 only
            // after it fails.
            DORTEVELUpdateUrls = new List<string>()
            {
                "https://www.shard-host.example/downloads/launcher/payload.json", "https://files.shard-host.example/payload.json"
            };

            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            TabVisibility = Visibility.Collapsed;

            //Initialize DORTEVEL settings
            VallaLiaHelper.InitConfig();

            // The launcher version goes into the first status line; the payload's LauncherVersion
            // is compared with it further below.
            AddToStatus($"UO:Renaissance Launcher v{VallaLiaHelper.GetLauncherVersion()} by Jordan", true, true);
            AddToStatus(string.Empty);

            // Must run before RefreshBackupList and the payload block. It creates BackupList,
            // NewsGallery, Releases, DORTEVELServers, DORTEVELAccounts and FilesToUpdate, and it
            // sets SelectedRelease, which UpdatePayload reads to decide whether to fetch the beta
            // payload.
            InitCommands();

            //UO Files
            try
            {
                // A failure here is only logged and leaves DortevelPath or BackupPath null; the
                // process checks and downloads later in this class build their paths from
                // DortevelPath.
                DortevelPath = VallaLiaHelper.GetInstallDir();
                RaisePropertyChanged(nameof(DortevelPath));

                BackupPath = VallaLiaHelper.GetBackupDir();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            //UO Files
            RefreshBackupList();

            // Everything that needs the payload sits in one try block. If UpdatePayload throws
            // after both sources fail, the news, servers, accounts, version checks and news timer
            // are all skipped, and only an error line is shown.
            try
            {
                //Grab payload
                AddToStatus("Connecting to UO:Renaissance.. ", false, true);

                UpdatePayload();

                AddToStatus("done", true, true);
                AddToStatus(string.Empty);

                //Init values from payload
                foreach (var item in DortevelModel.DortevelPayload.News)
                {
                    // Gallery entries follow the payload's News order, so NewsFlipIndex indexes
                    // both NewsGallery and News.
                    NewsGallery.Add(item.ImageUrl);
                }

                Releases.Add("Main");
                Releases.Add("Beta");

                //Load user accounts
                LoadAccountsList();

                //Init connection settings
                foreach (var item in DortevelModel.DortevelPayload.Config.LoginServers)
                {
                    DORTEVELServers.Add(item.Name);
                }


                //Needs launcher update?
                if (!DortevelModel.DortevelPayload.Config.LauncherVersion.Equals(VallaLiaHelper.GetLauncherVersion()))
                {
                    // This is a plain string comparison, so any difference, older or newer, is
                    // reported as a new version.
                    AddToStatus($"A new version of the UO:Renaissance Launcher is available.\n\nYour version: v{VallaLiaHelper.GetLauncherVersion()} | Latest Version: v{DortevelModel.DortevelPayload.Config.LauncherVersion}\n");
                }

                //Installed? Needs update? Or ready to go?
                if (!VallaLiaHelper.IsInstalled())
                {
                    // Two-second timers that fire once: they post the install or update notice
                    // after construction has finished, and each one stops itself on its first
                    // tick.
                    var installDispatch = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    installDispatch.Tick += delegate (object o, EventArgs a)
                    {
                        AddToStatus("UO:Renaissance isn't installed. Click 'Install' above to get started.");
                        installDispatch.Stop();
                    };
                    installDispatch.Start();
                }
                else if (!DortevelModel.DortevelPayload.Config.ClientVersion.Equals(VallaLiaHelper.GetDortevelVersion()))
                {
                    var updateDispatch = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    updateDispatch.Tick += delegate (object o, EventArgs a)
                    {
                        AddToStatus($"A new version of the UO:Renaissance client is available. Your version: v{VallaLiaHelper.GetDortevelVersion()} | Latest Version: v{DortevelModel.DortevelPayload.Config.ClientVersion}");

                        //Show popup if not checked out
                        if (ShowUpdateDialogCommand.CanExecute(null))
                        {
                            ShowUpdateDialogCommand.Execute(null);
                        }

                        updateDispatch.Stop();
                    };
                    updateDispatch.Start();
                }
                else
                {
                    AddToStatus($"You are running the latest version of UO:Renaissance v{VallaLiaHelper.GetDortevelVersion()}");
                }

                //News flipper
                _dispatch = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(10)
                };
                _dispatch.Tick += delegate (object o, EventArgs a)
                {
                    // The index advances every 10 seconds and wraps only once. With 3 news items
                    // it goes 0, 1, 2, then back to 0, and the timer stops, so the gallery cycles
                    // a single time. With an empty News list it resets to 0 and stops on the first
                    // tick.
                    if ((NewsFlipIndex + 1) >= DortevelModel.DortevelPayload.News.Count)
                    {
                        NewsFlipIndex = 0;
                        _dispatch.Stop();
                    }
                    else
                    {
                        NewsFlipIndex = NewsFlipIndex + 1;
                    }
                };

                _dispatch.Start();

            }
            catch (Exception ex)
            {
                AddToStatus("There was an error. Please review the logs.");
                LogHelper.LogError(ex);
            }
        }

        #region Methods

        /// <summary>
        /// Rebuilds DORTEVELAccounts from the stored accounts and selects index 0 even when the
        /// list is empty, so callers check Count before they use the selection.
        /// </summary>
        private void LoadAccountsList()
        {
            DORTEVELAccounts.Clear();
            var accounts = VallaLiaHelper.GetAccounts();

            foreach (var item in accounts)
            {
                DORTEVELAccounts.Add(item.Username);
            }

            //Default starting account to first
            SelectedDORTEVELAccount = 0;
        }

        /// <summary>
        /// Wires the commands, restores the saved options and creates the bound collections; the
        /// constructor relies on all of these existing once this returns.
        /// </summary>
        private void InitCommands()
        {
            //Setup commands
            InstallUpdateCommand = new RelayCommand(DoConfirmInstall, false);
            PlayDortevelCommand = new RelayCommand(DoPlayDortevel, false);
            SetDortevelPathCommand = new RelayCommand(DoSetDortevelPath, false);
            SetBackupPathCommand = new RelayCommand(DoSetBackupPath, false);

            //Disable method
            IsButtonEnabled = true;

            //Display options
            UseClassicUO = ClassicUOHelper.UseClassicUO();
            // ClassicUOHelper.UseClassicUO is read twice so that the two client flags start out
            // opposite.
            UseOSI = !ClassicUOHelper.UseClassicUO();

            //Determine start options
            if (VallaLiaHelper.GetLauncherAction() == 2)
            {
                // Stored launcher action codes: 2 closes, 1 minimizes, and any other value does
                // nothing. DoPlayDortevel writes the same codes.
                CloseOnEnter = true;
            }
            else if (VallaLiaHelper.GetLauncherAction() == 1)
            {
                MinimizeOnEnter = true;
            }
            else
            {
                NothingOnEnter = true;
            }

            //Multi clients
            OpenMultipleClients = VallaLiaHelper.OpenMultipleClients();

            // A saved beta flag maps to index 1 (Beta); otherwise the index is 0 (Main).
            SelectedRelease = (VallaLiaHelper.UseBeta()) ? 1 : 0;

            //Display commands
            MyDORTEVELCommand = new RelayCommand(DoMyDORTEVEL, false);
            WebsiteCommand = new RelayCommand(DoWebsite, false);
            TutorialCommand = new RelayCommand(DoTutorial, false);
            ForumsCommand = new RelayCommand(DoForums, false);
            DiscordCommand = new RelayCommand(DoDiscord, false);
            OptionsCommand = new RelayCommand(DoOptions, false);
            LogsCommand = new RelayCommand(DoLogs, false);
            ReleaseNotesCommand = new RelayCommand(DoReleaseNotes, false);
            PerformBackupCommand = new RelayCommand(DoProcessBackup, false);
            PerformRestoreCommand = new RelayCommand(DoProcessRestore, false);
            OpenBackupFolderCommand = new RelayCommand(DoOpenBackupFolder, false);
            AddAccountCommand = new RelayCommand(DoAccountAdd, false);
            RemoveAccountCommand = new RelayCommand(DoAccountRemove, false);
            ApplyMods = new RelayCommand(DoApplyMods, false);
            EnableMaps = new RelayCommand(DoEnableMaps, false);

            //Backup
            BackupList = new ObservableCollection<string>();

            //News
            NewsGalleryCommand = new RelayCommand(DoNewsGallery, false);
            // Created here so the constructor can fill it from the payload later.
            NewsGallery = new ObservableCollection<string>();

            //Launcher
            DORTEVELServers = new ObservableCollection<string>();
            DORTEVELAccounts = new ObservableCollection<string>();
            Releases = new ObservableCollection<string>();
            // Starts as an empty list; PerformUpdate later replaces it with a new instance.
            FilesToUpdate = new ObservableCollection<DortevelFile>();
        }

        /// <summary>
        /// Lists the backups reported by BackupHelper. Errors are logged and leave whatever entries
        /// were added before the failure.
        /// </summary>
        private void RefreshBackupList()
        {
            try
            {
                BackupList.Clear();
                foreach (var backup in BackupHelper.GetBackupList())
                {
                    // The "g" format gives a short date and time; only the part before the first
                    // space is used to find the folder.
                    BackupList.Add($"{backup.Name} - {backup.LastWriteTime:g}");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        #region Bindings

        /// <summary>
        /// Property for displaying text to the status box
        /// </summary>
        public string StatusText
        {
            // AddToStatus only ever appends to this text.
            get => _statusText;
            set
            {
                _statusText = value;
                RaisePropertyChanged(nameof(StatusText));
            }
        }

        private string _statusText;

        /// <summary>
        /// Property for main progress of the current file being downloaded
        /// </summary>
        public double CurrentProgress
        {
            // The progress properties have private setters, so only this class's download and
            // worker code updates them.
            get => _currentProgress;
            private set
            {
                _currentProgress = value;
                RaisePropertyChanged(nameof(CurrentProgress));
            }
        }

        private double _currentProgress;

        /// <summary>
        /// Pretty string format for current file being downloaded
        /// </summary>
        public string CurrentProgressString
        {
            // Percentage text set by the download progress handlers; for example, 42 becomes
            // "42%".
            get => _currentProgressString;
            private set
            {
                _currentProgressString = value;
                RaisePropertyChanged(nameof(CurrentProgressString));
            }
        }

        private string _currentProgressString;

        /// <summary>
        /// Pretty string format showing MB downloaded of total file size
        /// </summary>
        public string CurrentSizeString
        {
            // Two-line text: the current file's bytes received out of its size, then the running
            // total from CurrentTotalDownloadedString.
            get => _currentSizeString;
            private set
            {
                _currentSizeString = value;
                RaisePropertyChanged(nameof(CurrentSizeString));
            }
        }

        private string _currentSizeString;

        /// <summary>
        /// Total download size when updating client
        /// </summary>
        public long CurrentTotalDownloadSize
        {
            // Sum of DortevelFile.Size over FilesToUpdate, computed in PerformUpdate. When it is
            // zero, DownloadFiles reports 0% overall.
            get => _currentTotalDownloadSize;
            private set
            {
                _currentTotalDownloadSize = value;
                RaisePropertyChanged(nameof(CurrentTotalDownloadSize));
            }
        }

        private long _currentTotalDownloadSize;

        /// <summary>
        /// Total bytes downloaded when updating client
        /// </summary>
        public long CurrentTotalBytesDownloaded
        {
            // Advanced by the payload's Size for each file once its download returns, not by the
            // bytes actually received.
            get => _currentTotalBytesDownloaded;
            private set
            {
                _currentTotalBytesDownloaded = value;
                RaisePropertyChanged(nameof(CurrentTotalBytesDownloaded));
            }
        }

        private long _currentTotalBytesDownloaded;

        /// <summary>
        /// Total download progress when updating client
        /// </summary>
        public double CurrentTotalDownloadedProgress
        {
            // Percent of the total; for example, 30 MB done out of 120 MB gives 25.
            get => _currentTotalDownloadedProgress;
            private set
            {
                _currentTotalDownloadedProgress = value;
                RaisePropertyChanged(nameof(CurrentTotalDownloadedProgress));
            }
        }

        private double _currentTotalDownloadedProgress;

        /// <summary>
        /// Total download progress string when updating client
        /// </summary>
        public string CurrentTotalDownloadedString
        {
            get => _currentTotalDownloadedString;
            private set
            {
                _currentTotalDownloadedString = value;
                RaisePropertyChanged(nameof(CurrentTotalDownloadedString));
            }
        }

        private string _currentTotalDownloadedString;


        /// <summary>
        /// Text to display on the news banner
        /// </summary>
        public string NewsBannerText
        {
            get => _newsBannerText;
            private set
            {
                _newsBannerText = value;
                RaisePropertyChanged(nameof(NewsBannerText));
            }
        }

        private string _newsBannerText;

        /// <summary>
        /// UO:R installed location
        /// </summary>
        public string DortevelPath
        {
            // Install folder shown to the user. It is the root for every download, extraction,
            // hash check and file operation, and it is set from VallaLiaHelper.GetInstallDir.
            get => _dortevelPath;
            private set
            {
                _dortevelPath = value;
                RaisePropertyChanged(nameof(DortevelPath));
            }
        }

        private string _dortevelPath;

        /// <summary>
        /// Backup location
        /// </summary>
        public string BackupPath
        {
            // Backup folder shown to the user; SelectedBackupFolder reads
            // VallaLiaHelper.GetBackupDir directly instead of this value.
            get => _backupPath;
            private set
            {
                _backupPath = value;
                RaisePropertyChanged(nameof(BackupPath));
            }
        }

        private string _backupPath;

        /// <summary>
        /// Boolean for determining if build button is enabled
        /// </summary>
        public bool IsButtonEnabled
        {
            // Cleared while install, update or mod work runs and set back by their completion
            // paths; InitCommands sets it to true at startup.
            get => _isButtonEnabled;
            private set
            {
                _isButtonEnabled = value;
                RaisePropertyChanged(nameof(IsButtonEnabled));
            }
        }

        private bool _isButtonEnabled;

        /// <summary>
        /// News gallery image urls
        /// </summary>
        public ObservableCollection<string> NewsGallery
        {
            get => _newsGallery;
            set
            {
                _newsGallery = value;
                RaisePropertyChanged(nameof(NewsGallery));
            }
        }

        private ObservableCollection<string> _newsGallery;

        /// <summary>
        /// News gallery flipping
        /// </summary>
        public int NewsFlipIndex
        {
            // Index into both NewsGallery and the payload's News list; the news timer moves it and
            // DoNewsGallery reads it.
            get => _newsFlipIndex;
            set
            {
                _newsFlipIndex = value;
                RaisePropertyChanged(nameof(NewsFlipIndex));
            }
        }

        private int _newsFlipIndex;

        /// <summary>
        /// Server setting
        /// </summary>
        public int SelectedDORTEVELServer
        {
            // Index into Config.LoginServers. If reading the server at this index fails,
            // DoPlayDortevel falls back to a fixed server.
            get => _selectedDortevelServer;
            set
            {
                _selectedDortevelServer = value;
                RaisePropertyChanged(nameof(SelectedDORTEVELServer));
            }
        }

        private int _selectedDortevelServer;

        /// <summary>
        /// Account setting
        /// </summary>
        public int SelectedDORTEVELAccount
        {
            // Index into the accounts list from VallaLiaHelper.GetAccounts. LoadAccountsList sets
            // it to 0, and adding an account sets it to the last entry.
            get => _selectedDortevelAccount;
            set
            {
                _selectedDortevelAccount = value;
                RaisePropertyChanged(nameof(SelectedDORTEVELAccount));
            }
        }

        private int _selectedDortevelAccount;

        /// <summary>
        /// Selected backup
        /// </summary>
        public int BackupIndex
        {
            // Index into BackupList, read by SelectedBackupFolder.
            get => _backupIndex;
            set
            {
                _backupIndex = value;
                RaisePropertyChanged(nameof(BackupIndex));
            }
        }

        private int _backupIndex;

        /// <summary>
        /// Selected tab index; DoOptions switches to tab 2.
        /// </summary>
        public int TabIndex
        {
            get => _tabIndex;
            set
            {
                _tabIndex = value;
                RaisePropertyChanged(nameof(TabIndex));
            }
        }

        private int _tabIndex;

        /// <summary>
        /// Bound window state; DoPlayDortevel sets it to Minimized when MinimizeOnEnter is chosen.
        /// </summary>
        public WindowState CurWindowState
        {
            get => _curWindowState;
            set
            {
                _curWindowState = value;
                RaisePropertyChanged(nameof(CurWindowState));

            }
        }

        private WindowState _curWindowState;


        /// <summary>
        /// Selected release
        /// </summary>
        public int SelectedRelease
        {
            // 0 selects the main payload and file source, 1 the beta ones; DoPlayDortevel saves
            // this choice.
            get => _selectedRelease;
            set
            {
                _selectedRelease = value;
                RaisePropertyChanged(nameof(SelectedRelease));
            }
        }

        int _selectedRelease;

        
        /// <summary>
        /// Each link command hands a fixed address to OpenUrl.
        /// </summary>
        private void DoMyDORTEVEL()
        {
            //Open account page in browser
            OpenUrl("http://www.shard-host.example/myuormain");
        }

        private void DoWebsite()
        {
            //Open website in browser
            OpenUrl("http://www.shard-host.example/");
        }

        private void DoTutorial()
        {
            //Open tutorial in browser
            OpenUrl("http://www.shard-host.example/list/GettingStarted/P");
        }


        private void DoForums()
        {
            //Open forums in browser
            OpenUrl("http://forum.shard-host.example");
        }

        /// <summary>
        /// The invite link comes from the payload, so this command needs a payload to have been
        /// loaded.
        /// </summary>
        private void DoDiscord()
        {
            //Open invite link in browser
            OpenUrl(DortevelModel.DortevelPayload.Config.DiscordInviteLink);
        }
        private void DoOptions()
        {
            TabIndex = 2;
        }

        /// <summary>
        /// Passes the log path to OpenUrl, which starts it through Process.Start.
        /// </summary>
        private void DoLogs()
        {
            OpenUrl(LogHelper.LogPath);
        }

        private void DoReleaseNotes()
        {
            ReleaseNotesVisibility = ReleaseNotesVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Opens the link of the news item currently shown; NewsFlipIndex must be within the
        /// payload's News list.
        /// </summary>
        private void DoNewsGallery()
        {
            //Open news item in browser, user clicked on entry
            OpenUrl(DortevelModel.DortevelPayload.News[NewsFlipIndex].Url);
        }

        /// <summary>
        /// Starts the given address or path through Process.Start. A failure logs only the
        /// exception message and is otherwise ignored.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Executes the PlayDortevelCommand command.
        /// </summary>
        private void DoPlayDortevel()
        {
            //Launch UO
            if (!VallaLiaHelper.IsInstalled())
            {
                // Launching without an install turns into the install prompt, and nothing else in
                // this method runs.
                LogHelper.LogInfo("UO:R is not installed, prompting to install");

                if (ShowInstallDialogCommand.CanExecute(null))
                {
                    ShowInstallDialogCommand.Execute(null);
                }

                return;
            }

            // The client choice is saved before launching, whichever branch runs.
            VallaLiaHelper.UpdateUseClassicUO(UseClassicUO);

            if (UseClassicUO)
            {
                UseOSI = false;

                //Need server and account info
                LoginServer server = new LoginServer();

                try
                {
                    // Any exception while reading the selected server, such as an index beyond
                    // LoginServers, lands in the catch, which fills in a fixed host and port.
                    server = DortevelModel.DortevelPayload.Config.LoginServers[SelectedDORTEVELServer];
                }
                catch
                {
                    server.Host = "login.shard-host.example";
                    server.Port = 2593;
                }

                //Update value for disabling razor
                VallaLiaHelper.DisableRazor = DisableRazor;

                AddToStatus("Launching ClassicUO (" + server.Host + ")", true, true, true);

                // Accounts are read again from settings here rather than taken from
                // DORTEVELAccounts; both come from GetAccounts in the same order.
                var accounts = VallaLiaHelper.GetAccounts();
                // Three cases. With no stored accounts, one client starts without account details.
                // With OpenMultipleClients set, one client starts per account, 100 ms apart.
                // Otherwise only the selected account is used.
                if (accounts.Count == 0)
                {
                    ClassicUOHelper.RunClassicUO(server, "0");
                }
                else if (OpenMultipleClients && accounts.Count > 0)
                {
                    //Run all accounts
                    foreach (var account in accounts)
                    {
                        ClassicUOHelper.RunClassicUO(server, account, "0");

                        //Give it some time to open the next client
                        System.Threading.Thread.Sleep(100);
                    }
                }
                else
                {
                    //Run selected
                    ClassicUOHelper.RunClassicUO(server, accounts[SelectedDORTEVELAccount], "0");
                }
            }
            else
            {
                // The other client: RazorHelper sets compatibility mode and then starts it; the
                // server and account selections are not used on this path.
                UseOSI = true;
                AddToStatus("Launching OSI Client", true, true, true);

                //Setup Razor
                RazorHelper.SetRazorCompatibilityMode();

                RazorHelper.RunRazor();
            }

            //Store settings for startup action
            if (CloseOnEnter)
            {
                // These codes match the ones InitCommands reads back at startup.
                VallaLiaHelper.UpdateLauncherAction(2);
            }
            else if (MinimizeOnEnter)
            {
                VallaLiaHelper.UpdateLauncherAction(1);
            }
            else
            {
                VallaLiaHelper.UpdateLauncherAction(0);
            }

            VallaLiaHelper.UpdateRelease(SelectedRelease);

            VallaLiaHelper.UpdateOpenMultiple(OpenMultipleClients);

            //Close or minimize if needed
            if (CloseOnEnter)
            {
                // Shutdown comes after the settings are saved, so the next start sees the new
                // choices.
                Application.Current.Shutdown();
            }
            else if (MinimizeOnEnter)
            {
                CurWindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Executes the SetDortevelPathCommand command.
        /// </summary>
        private void DoSetDortevelPath()
        {
            //Bring up screen to set directory
            var dialog = new CommonOpenFileDialog();

            dialog.Title = "Select UO:Renaissance Install Folder:";
            dialog.IsFolderPicker = true;
            dialog.InitialDirectory = DortevelPath;

            dialog.AddToMostRecentlyUsedList = false;
            dialog.AllowNonFileSystemItems = false;
            dialog.DefaultDirectory = DortevelPath;
            dialog.EnsureFileExists = true;
            dialog.EnsurePathExists = true;
            dialog.EnsureReadOnly = false;
            dialog.EnsureValidNames = true;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;

            // Only an OK result changes anything. The chosen folder is saved and then read back,
            // so DortevelPath shows whatever VallaLiaHelper stored.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                //Update settings
                VallaLiaHelper.UpdateInstallDir(dialog.FileName);
                DortevelPath = VallaLiaHelper.GetInstallDir();
            }
        }

        private void DoSetBackupPath()
        {
            //Bring up screen to set directory
            var dialog = new CommonOpenFileDialog();

            dialog.Title = "Select Backup Folder:";
            dialog.IsFolderPicker = true;
            dialog.InitialDirectory = DortevelPath;

            dialog.AddToMostRecentlyUsedList = false;
            dialog.AllowNonFileSystemItems = false;
            dialog.DefaultDirectory = BackupPath;
            dialog.EnsureFileExists = true;
            dialog.EnsurePathExists = true;
            dialog.EnsureReadOnly = false;
            dialog.EnsureValidNames = true;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;

            // On OK the new folder is saved, read back into BackupPath, and the backup list is
            // rebuilt.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                //Update settings
                VallaLiaHelper.UpdateBackupPath(dialog.FileName);
                BackupPath = VallaLiaHelper.GetBackupDir();

                RefreshBackupList();
            }
        }

        /// <summary>
        /// Executes the InstallUpdateCommand command.
        /// </summary>
        private void DoConfirmInstall()
        {
            // If nothing is installed, the install prompt decides whether to go ahead. If the game
            // is installed, the install or update worker starts at once with no prompt.
            if (!VallaLiaHelper.IsInstalled())
            {
                //Show install message
                if (ShowInstallDialogCommand.CanExecute(null))
                {
                    ShowInstallDialogCommand.Execute(null);
                }
            }
            else
            {
                //Do install
                DoInstallUpdate();
            }
        }

        #endregion

        /// <summary>
        /// Starts the install or update worker. Its completion handler refreshes FilesToUpdate and
        /// turns the buttons back on.
        /// </summary>
        private void DoInstallUpdate()
        {
            //Create worker
            var worker = new BackgroundWorker();
            // DoWork runs on a thread-pool thread; RunWorkerCompleted is raised through the
            // synchronization context that was current when RunWorkerAsync was called.
            worker.DoWork += InstallUpdateBackgroundWorkerDoWork;
            worker.RunWorkerCompleted += InstallUpdateBackgroundWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the backup on a BackgroundWorker; the completed handler hides the spinner and
        /// reloads BackupList.
        /// </summary>
        private void DoProcessBackup()
        {
            //Create worker
            var worker = new BackgroundWorker();
            worker.DoWork += PerformBackup;
            worker.RunWorkerCompleted += PerformBackupCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Hides the spinner, reports completion and reloads BackupList so the new backup appears
        /// in the list.
        /// </summary>
        private void PerformBackupCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            AddToStatus("Backup complete");

            RefreshBackupList();
        }

        /// <summary>
        /// Worker-thread body. The status line and spinner are set before the long BackupHelper
        /// call.
        /// </summary>
        private void PerformBackup(object sender, DoWorkEventArgs e)
        {
            if (CreateFullZipBackup)
            {
                AddToStatus("Creating full zip backup, please wait.. ", false, true);
            }
            else
            {
                AddToStatus("Creating backup, please wait.. ", false, true);
            }
            ProgressBarIndeterminateVisibility = Visibility.Visible;
            
            BackupHelper.ProcessBackup(CreateFullZipBackup);
        }

        private void DoProcessRestore()
        {
            //Create worker
            var worker = new BackgroundWorker();
            worker.DoWork += PerformRestore;
            worker.RunWorkerCompleted += PerformRestoreCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// e.Error holds any exception thrown by PerformRestore, including an invalid BackupIndex
        /// in SelectedBackupFolder, and decides which message is shown.
        /// </summary>
        private void PerformRestoreCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            AddToStatus(e.Error == null ? "Restore complete" : "Restore failed: " + e.Error.Message);
        }

        /// <summary>
        /// Sets the status and spinner first, then restores the folder chosen in BackupList.
        /// </summary>
        private void PerformRestore(object sender, DoWorkEventArgs e)
        {
            AddToStatus("Restoring backup, please wait.. ", false, true);
            ProgressBarIndeterminateVisibility = Visibility.Visible;

            BackupHelper.ProcessRestore(SelectedBackupFolder());
        }

        /// <summary>
        /// Folder of the backup selected in BackupList, whose entries start with the folder name
        /// </summary>
        private string SelectedBackupFolder()
        {
            // Takes the text before the first space; an entry "Nightly - <time>" gives "Nightly".
            // An empty list or an out-of-range BackupIndex throws here.
            var backup = BackupList[BackupIndex].Split(' ')[0];

            // Joined to the configured backup folder from VallaLiaHelper, not to BackupPath.
            return Path.Combine(VallaLiaHelper.GetBackupDir(), backup);
        }

        private void DoOpenBackupFolder()
        {
            try
            {
                // Opens the folder through Process.Start; any failure, including having no
                // selection, is logged.
                Process.Start(SelectedBackupFolder());
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void DoAccountAdd()
        {
            // The null parameter makes the login dialog action run on a background task.
            if (ShowNewAccountDialogCommand.CanExecute(null))
            {
                ShowNewAccountDialogCommand.Execute(null);
            }
        }

        /// <summary>
        /// Enables the map overlays by removing the trailing ".x" from the two data files. Only the
        /// ".x" names are checked, so a file that was already renamed is skipped.
        /// </summary>
        private void DoEnableMaps()
        {
            //Set paths
            var surveyOriginal = Path.Combine(ClassicUOHelper.GetClientDataFolder(), "DORTEVELGeoSurvey.csv.x");
            var oakOriginal = Path.Combine(ClassicUOHelper.GetClientDataFolder(), "DORTEVELOakMap.csv.x");

            AddToStatus("Renaming map files..");

            //Rename the files for map overlays to load
            if (File.Exists(surveyOriginal))
            {
                AddToStatus("DORTEVELGeoSurvey.csv.x -> DORTEVELGeoSurvey.csv");
                File.Move(surveyOriginal, Path.Combine(ClassicUOHelper.GetClientDataFolder(), "DORTEVELGeoSurvey.csv"));
            }
            if (File.Exists(oakOriginal))
            {
                AddToStatus("DORTEVELOakMap.csv.x -> DORTEVELOakMap.csv");
                File.Move(oakOriginal, Path.Combine(ClassicUOHelper.GetClientDataFolder(), "DORTEVELOakMap.csv"));
            }

            AddToStatus("Complete. Right-click World Map in ClassicUO and reload the maps.");
        }

        /// <summary>
        /// Same worker wiring as the Yes branch of ShowApplyModsMessage, but without the
        /// confirmation dialog.
        /// </summary>
        private void DoApplyMods()
        {
            //Create worker
            var worker = new BackgroundWorker();
            worker.DoWork += ApplySelectedMods;
            worker.RunWorkerCompleted += ApplySelectedModsCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Imports every .bmp file from Resources/Mods/&lt;modFolder&gt; under the app's base
        /// folder into the gump or art data held in memory; ApplySelectedMods saves the result
        /// afterwards. Each file name is a hex index, so 1F4.bmp gives index 500. Folders
        /// containing "GUMP_" go to Gumps.ReplaceGump and those containing "ART_" go to
        /// Art.ReplaceStatic; any other folder converts its bitmaps but replaces nothing. A file
        /// name that is not valid hex throws FormatException, which propagates out to the worker.
        /// </summary>
        private void PatchFile(string modFolder)
        {
            //Get artwork files to import
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Mods", modFolder);
            var modFiles = Directory.GetFiles(path, "*.bmp");

            foreach (var modFile in modFiles)
            {
                //Load bitmap
                using var loadedBitmap = new System.Drawing.Bitmap(modFile);

                //Convert to 16bit ARGB1555
                var convertedBitmap = Utils.ConvertBmp(loadedBitmap);

                //Get Index from filename
                var index = Convert.ToInt32(Path.GetFileNameWithoutExtension(modFile), 16);

                //Inject while auto-patching dimension
                if (modFolder.Contains("GUMP_"))
                {
                    Gumps.ReplaceGump(index, convertedBitmap);
                }
                else if (modFolder.Contains("ART_"))
                {
                    Art.ReplaceStatic(index, convertedBitmap);
                }
            }
        }

        /// <summary>
        /// Worker body for mods, in two phases. First the gumps are loaded, patched, saved to
        /// Resources/temp, copied over the install's gumpart.mul and gumpidx.mul, and deleted from
        /// temp; then the art phase repeats this with art.mul and artidx.mul. Each phase saves only
        /// if it patched something. The bags, spell icon and reagent choices are either-or chains
        /// where the first true flag wins; GumpTradeWindow, GumpIoloBags, ArtBoatSails,
        /// ArtGemsJewelry and ArtTools apply independently.
        /// </summary>
        private void ApplySelectedMods(object sender, DoWorkEventArgs e)
        {
            //Patch any selected art bitmaps in UO:R
            AddToStatus("Applying gump mods, please wait..");

            // Refuses to write while any process is running from inside DortevelPath, because the
            // .mul files in that folder are about to be overwritten.
            Process[] pList = Process.GetProcesses();

            ProgressBarIndeterminateVisibility = Visibility.Visible;
            IsButtonEnabled = false;

            // Check if UO:Rn client is running       
            foreach (var process in pList)
            {
                try
                {
                    // Reading MainModule throws for processes this one cannot inspect, and the
                    // empty catch skips those. The match is a case-insensitive prefix test against
                    // DortevelPath.
                    if (process.MainModule == null || !process.MainModule.FileName.StartsWith(DortevelPath, StringComparison.InvariantCultureIgnoreCase)) continue;
                    AddToStatus(string.Empty);
                    var error = $"Error: `{process.MainModule.FileName}` is running/open in `{DortevelPath}`. Please close out any clients or other files that are open in that folder and try again.";
                    AddToStatus(error);

                    MessageBox.Show(error, @"Open Files Detected", MessageBoxButton.OK, MessageBoxImage.Hand);

                    LogHelper.LogError(error);

                    // Returning ends the worker; ApplySelectedModsCompleted still runs and turns
                    // the buttons back on.
                    return;
                }
                catch
                {
                    // access denied, ignore process
                }
            }

            AddToStatus("- Loading gump file");

            // Gumps and Art both read from the install folder set here; Art.Reload later depends
            // on the same path.
            Files.SetMulPath(VallaLiaHelper.GetInstallDir());
            Gumps.Reload();

            // Each flag is set when its phase patched something, and it gates that phase's slow
            // save and copy.
            var checkForSave = false;
            var checkForArtSave = false;

            //Brighter Bags
            if (GumpBrighterBags)
            {
                AddToStatus("- Patching 'Brighter Bags'");

                PatchFile("GUMP_BrighterBags");

                AddToStatus("..done");

                checkForSave = true;
            }
            else if (GumpGreenBags)
            {
                AddToStatus("- Patching 'Green Bags'");

                PatchFile("GUMP_GreenBags");

                AddToStatus("..done");

                checkForSave = true;
            }

            //Spell Icons 1
            if (ColoredSpellIcons1)
            {
                AddToStatus("- Patching 'Colored Spell Icons 1'");

                PatchFile("GUMP_ColoredSpellIcons1");

                AddToStatus("..done");

                checkForSave = true;
            }
            else if (ColoredSpellIcons2)
            {
                AddToStatus("- Patching 'Colored Spell Icons 2'");

                PatchFile("GUMP_ColoredSpellIcons2");

                AddToStatus("..done");

                checkForSave = true;
            }
            else if (ColoredSpellIcons3)
            {
                AddToStatus("- Patching 'Colored Spell Icons 3'");

                PatchFile("GUMP_ColoredSpellIcons3");

                AddToStatus("..done");

                checkForSave = true;
            }
            else if (GumpPepperSpellIcons)
            {
                AddToStatus("- Patching 'Pepper's Spell Icons'");

                PatchFile("GUMP_PepperSpellIcons");

                AddToStatus("..done");

                checkForSave = true;
            }

            //Trade Window
            if (GumpTradeWindow)
            {
                AddToStatus("- Patching 'Trade Window'");

                PatchFile("GUMP_TradeWindow");

                AddToStatus("..done");

                checkForSave = true;
            }

            //Iolo Bags
            if (GumpIoloBags)
            {
                AddToStatus("- Patching 'Iolo's Bags'");

                PatchFile("GUMP_IoloBags");

                AddToStatus("..done");

                checkForSave = true;
            }

            // Only the save and copy are guarded here. An exception thrown by PatchFile above is
            // not caught, so it ends the worker and the art phase never runs.
            try
            {
                //Save
                if (checkForSave)
                {
                    AddToStatus("- Saving gump, this may take a few moments..");

                    //Save temp dir
                    var tempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "temp");

                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }

                    // Saves to a temp folder first, so the installed files are replaced only after
                    // a complete save.
                    Gumps.Save(tempFolder);

                    AddToStatus("- Save complete, copying files..");

                    // Overwrites the installed gump files. A failed copy is reported by the catch
                    // below, and the art phase still runs afterwards.
                    File.Copy(Path.Combine(tempFolder, "gumpart.mul"), Path.Combine(VallaLiaHelper.GetInstallDir(), "gumpart.mul"), true);
                    File.Copy(Path.Combine(tempFolder, "gumpidx.mul"), Path.Combine(VallaLiaHelper.GetInstallDir(), "gumpidx.mul"), true);

                    //Cleanup
                    File.Delete(Path.Combine(tempFolder, "gumpart.mul"));
                    File.Delete(Path.Combine(tempFolder, "gumpidx.mul"));

                    AddToStatus("Done applying gump mods\n\n");
                }
                else
                {
                    AddToStatus("No gump mods selected, skipping..\n\n");
                }
            }
            catch (Exception ex)
            {
                AddToStatus("Issue patching gump files");
                LogHelper.LogError(ex);
            }



            //Check Art mods
            AddToStatus("Applying art mods, please wait..");

            AddToStatus("- Loading art file");

            //Load art file
            Art.Reload();

            //Better reags
            if (ArtBetterRegs)
            {
                AddToStatus("- Patching 'Better Regs'");

                PatchFile("ART_BetterReagents1");

                AddToStatus("..done");

                checkForArtSave = true;
            }
            else if (ArtLargeRegs)
            {
                AddToStatus("- Patching 'Larger Regs'");

                PatchFile("ART_BetterReagents2");

                AddToStatus("..done");

                checkForArtSave = true;
            }
            else if (ArtIoloRegs)
            {
                AddToStatus("- Patching 'Iolo's Regs'");

                PatchFile("ART_IoloReagents1");

                AddToStatus("..done");

                checkForArtSave = true;
            }


            if (ArtBoatSails)
            {
                AddToStatus("- Patching 'No Boat Sails'");

                PatchFile("ART_NoBoatSails");

                AddToStatus("..done");

                checkForArtSave = true;
            }

            if (ArtGemsJewelry)
            {
                //Brighter gems and jewelry
                AddToStatus("- Patching 'Gems and Jewelry'");

                PatchFile("ART_GemsJewelry");

                AddToStatus("..done");

                checkForArtSave = true;
            }

            if (ArtTools)
            {
                //Tool art
                AddToStatus("- Patching 'Misc Items'");

                PatchFile("ART_MiscItems");

                AddToStatus("..done");

                checkForArtSave = true;
            }


            try
            {
                //Save
                if (checkForArtSave)
                {
                    AddToStatus("- Saving art file, this may take a few moments..");

                    //Save temp dir
                    var tempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "temp");

                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }

                    // Same save-to-temp-then-copy pattern as the gump phase.
                    Art.Save(tempFolder);

                    AddToStatus("- Save complete, copying files..");

                    File.Copy(Path.Combine(tempFolder, "art.mul"), Path.Combine(VallaLiaHelper.GetInstallDir(), "art.mul"), true);
                    File.Copy(Path.Combine(tempFolder, "artidx.mul"), Path.Combine(VallaLiaHelper.GetInstallDir(), "artidx.mul"), true);

                    //Cleanup
                    File.Delete(Path.Combine(tempFolder, "art.mul"));
                    File.Delete(Path.Combine(tempFolder, "artidx.mul"));

                    AddToStatus("Done applying art mods\n\n");
                }
                else
                {
                    AddToStatus("No art mods selected, skipping..\n\n");
                }
            }
            catch (Exception ex)
            {
                AddToStatus("Issue patching art files");
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Runs when the worker finishes, even after an early return or an exception in the worker.
        /// </summary>
        private void ApplySelectedModsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            IsButtonEnabled = true;
        }

        /// <summary>
        /// Removes the account at the current selection from settings and rebuilds the list; it
        /// does nothing when no accounts are stored.
        /// </summary>
        private void DoAccountRemove()
        {
            //Remove selected account
            var accounts = VallaLiaHelper.GetAccounts();
            if (accounts.Count == 0) { return; }

            // Passes the raw index, which matches the order LoadAccountsList uses.
            VallaLiaHelper.RemoveAccount(this._selectedDortevelAccount);

            // LoadAccountsList already resets the selection to 0; the check below repeats that
            // only when entries remain.
            LoadAccountsList();

            //Default starting account to first
            if (DORTEVELAccounts.Count > 0)
            {
                SelectedDORTEVELAccount = 0;
            }
        }

        /// <summary>
        /// Worker method to install/update UO:R
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstallUpdateBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The buttons stay disabled while the work runs; the completion handler turns them
                // back on even when a path below returns early.
                IsButtonEnabled = false;

                AddToStatus($"Checking for open files in {DortevelPath}..");

                Process[] pList = Process.GetProcesses();

                // Check if UO:Rn client is running       
                foreach (var process in pList)
                {
                    try
                    {
                        // Same open-process guard as in ApplySelectedMods: any readable process
                        // whose executable path starts with DortevelPath stops the install or
                        // update.
                        if (process.MainModule == null || !process.MainModule.FileName.StartsWith(DortevelPath, StringComparison.InvariantCultureIgnoreCase)) continue;
                        AddToStatus(string.Empty);
                        var error = $"Error: `{process.MainModule.FileName}` is running/open in `{DortevelPath}`. Please close out any clients or other files that are open in that folder and try again.";
                        AddToStatus(error);

                        MessageBox.Show(error, @"Open Files Detected", MessageBoxButton.OK, MessageBoxImage.Hand);

                        LogHelper.LogError(error);

                        // Ends the worker; InstallUpdateBackgroundWorkerCompleted still resets the
                        // buttons and the progress bar.
                        return;
                    }
                    catch
                    {
                        // access denied, ignore process
                    }
                }

                //Check if files exist. If not, download client files and process file operations
                if (!VallaLiaHelper.IsInstalled() && !VallaLiaHelper.BypassZip())
                {
                    // Fresh-install path, taken only when nothing is installed and BypassZip is
                    // false; the else branch below handles every other case.
                    AddToStatus("Installing UO:Renaissance..");

                    // The archive name comes from the payload version: ClientVersion 1.2.3 gives
                    // DORTEVELClient-v1.2.3.zip, fetched from the resource URL that ClientSource
                    // selects.
                    var fileName = $"DORTEVELClient-v{DortevelModel.DortevelPayload.Config.ClientVersion}.zip";
                    var fileUrl = $"{DORTEVELResourceUrls[DortevelModel.DortevelPayload.Config.ClientSource]}/{fileName}";
                    // The archive is downloaded into the install folder itself and deleted after
                    // extraction.
                    var dest = Path.Combine(DortevelPath, fileName);

                    AddToStatus($"Downloading {fileName}, this make take a few minutes..", true, true, true);

                    //place it in the install dir
                    if (!Directory.Exists(DortevelPath))
                    {
                        Directory.CreateDirectory(DortevelPath);
                    }

                    //Delete old file if needed...
                    if (File.Exists(dest))
                    {
                        // Removes an archive left behind by an earlier attempt before downloading
                        // again.
                        File.Delete(dest);
                    }

                    //Update progress
                    DownloadFileHttpClient(fileUrl, dest);

                    //Update UI
                    CurrentSizeString = string.Empty;
                    // Per-file progress is cleared once the blocking download has returned.
                    CurrentProgress = 0;
                    CurrentProgressString = string.Empty;

                    AddToStatus($"Download complete, installing to {DortevelPath}..", true, true, true);

                    //Unzip file
                    using (var archive = ZipFile.OpenRead(dest))
                    {
                        var fileCount = 0;

                        foreach (var entry in archive.Entries)
                        {
                            fileCount++;

                            // Entries with an empty Name are directory entries and are skipped;
                            // their folders are created from the file entries' paths instead.
                            if (!string.IsNullOrEmpty(entry.Name))
                            {
                                var path = Path.Combine(DortevelPath, entry.FullName);

                                // Entries whose resolved path leaves DortevelPath, such as ones
                                // containing "..", are logged and skipped.
                                if (!IsWithinFolder(DortevelPath, path))
                                {
                                    LogHelper.LogError($"Skipping archive entry outside of install folder: {entry.FullName}");
                                    continue;
                                }

                                Directory.CreateDirectory(Path.GetDirectoryName(path));

                                AddToStatus(path ?? "", false);

                                // Overwrites existing files, so leftovers from an earlier partial
                                // install are replaced.
                                entry.ExtractToFile(path, true);

                                AddToStatus("..done");
                            }
                        }
                    }

                    //Delete download to clean up
                    File.Delete(dest);

                    // The integrity check that follows fills FilesToUpdate with anything the
                    // archive lacked or got wrong and runs the payload's file operations; this
                    // path does not download the files it collects.
                    AddToStatus("All files have been extracted, running file integrity check..", true, true, true);

                    //Update process to update META file
                    PerformUpdate(true);

                    AddToStatus("UO:Renaissance has been installed. Click 'Enter Britannia' to begin!", true, true, true);
                }
                else
                {
                    // Update path. PerformUpdate collects the missing or mismatched files, and
                    // then one of three outcomes follows.
                    AddToStatus("Updating UO:Renaissance..");

                    //Perform update to find all new files
                    PerformUpdate(true);

                    //Do we have new files?
                    if (FilesToUpdate.Count == 0)
                    {
                        AddToStatus(
                            VallaLiaHelper.GetDortevelVersion().Equals("0.0.0.0")
                                ? "Error: Unable to verify latest DORTEVEL version, can't read uorversion.txt"
                                : $"You are running the latest version of UO:Renaissance v{VallaLiaHelper.GetDortevelVersion()}", true, true, true);

                    }
                    else if (VallaLiaHelper.IsInstalled())
                    {
                        //Show popup
                        if (ShowUpdateDialogCommand.CanExecute(null))
                        {
                            // Installed with differences: the update prompt decides, and it runs
                            // on a background task because the parameter is null.
                            ShowUpdateDialogCommand.Execute(null);
                        }
                    }
                    else
                    {
                        //download!
                        AddToStatus($"Downloading and installing {FilesToUpdate.Count} files, this make take a few minutes.");
                        // Reached only when nothing is installed and BypassZip is set; the files
                        // are downloaded without a prompt.
                        DownloadFiles();

                        AddToStatus("UO:Renaissance has been updated. Click 'Enter Britannia' to begin!", true, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                //Something really wrong here!
                MessageBox.Show(
                    "Unexpected error. Please review generated log file in '" +
                    VallaLiaHelper.GetConfigFilePath() + "'");

                // The message points at the config file path; the exception and any inner
                // exception go to the log.
                LogHelper.LogError(ex);

                if (ex.InnerException != null)
                {
                    LogHelper.LogError(ex.InnerException);
                }
            }

            IsButtonEnabled = true;
        }

        private void InstallUpdateBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // PerformUpdate replaced FilesToUpdate with a new collection, and that property raises
            // no change event, so bindings are told here, but only when the list has entries.
            if (FilesToUpdate != null && FilesToUpdate.Count > 0)
            {
                //Refresh file list
                RaisePropertyChanged(nameof(FilesToUpdate));
            }

            IsButtonEnabled = true;
            CurrentProgress = 0;
        }

        /// <summary>
        /// Worker method to update UO:R
        /// </summary>
        private void PerformUpdate(bool force)
        {
            // Always reloads the payload, and force decides whether local files are checked.
            // IsButtonEnabled is left false; the caller's completion path turns it back on.
            IsButtonEnabled = false;

            //Update payload
            UpdatePayload();

            //Init list
            FilesToUpdate = new ObservableCollection<DortevelFile>();

            //Update UO files
            if (force)
            {
                //Check directory structure and make
                FileManagementHelper.CheckDirectory(DortevelPath);

                //Compare md5 against mastermd5, if in any required dirs
                AddToStatus($"Comparing payload to {DortevelPath}.. ");

                // Each payload file is looked up at DortevelPath joined with a backslash. A file
                // that exists and has a matching MD5, or no hash in the payload, is kept; a file
                // with a different MD5 or one that is missing is queued in FilesToUpdate.
                foreach (var checkFile in DortevelModel.DortevelPayload.Files)
                {
                    var filePath = $"{DortevelPath}\\{checkFile.Name}";
                    AddToStatus($"Checking {checkFile.Name}.. ", false, log: true);

                    //Check MD5 if file already exists
                    if (File.Exists(filePath))
                    {
                        //Evaluate if your md5 matches - only update mismatches
                        if (string.IsNullOrEmpty(checkFile.Hash))
                        {
                            AddToStatus("file exists, hash check skipped", true, true);
                        }
                        else if (FileManagementHelper.GetMd5CheckSum(filePath).Equals(checkFile.Hash))
                        {
                            AddToStatus("ok", true, true);
                        }
                        else
                        {
                            AddToStatus("mismatch", true, true);
                            FilesToUpdate.Add(checkFile);
                        }
                    }
                    else
                    {
                        AddToStatus("missing", true, true);
                        //Missing file - update
                        FilesToUpdate.Add(checkFile);
                    }
                }

                //Determine total download size
                CurrentTotalDownloadSize = 0;
                // The total download size comes from the payload sizes; for example, files of 10
                // MB and 5 MB give 15 MB.
                foreach (var updateFile in FilesToUpdate)
                {
                    CurrentTotalDownloadSize += updateFile.Size;
                }

                //Perform file operations
                foreach (var operation in DortevelModel.DortevelPayload.Config.Operations)
                {
                    // Operations run after the comparison, so a file queued above may still be
                    // deleted or renamed here. Only files that exist inside DortevelPath are
                    // touched. Type must be exactly "delete" or "rename"; any other value is
                    // ignored.
                    var checkPath = Path.Combine(DortevelPath, operation.File);
                    if (IsWithinFolder(DortevelPath, checkPath) && File.Exists(checkPath))
                    {
                        if (operation.Type.Equals("delete"))
                        {
                            try
                            {
                                AddToStatus($"Deleting {checkPath}");
                                // A failed delete is logged, and the next operation still runs.
                                File.Delete(checkPath);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogError(ex);
                            }
                        }
                        else if (operation.Type.Equals("rename"))
                        {
                            try
                            {
                                // The rename target is resolved against DortevelPath and rejected
                                // if it falls outside it. An existing target is deleted first,
                                // because File.Move does not overwrite.
                                var newFile = Path.Combine(DortevelPath, operation.Value);
                                if (!IsWithinFolder(DortevelPath, newFile))
                                {
                                    throw new InvalidOperationException($"Rename target is outside of install folder: {operation.Value}");
                                }

                                AddToStatus($"Renaming {checkPath} to {newFile}");

                                //delete old one if it exists
                                if (File.Exists(newFile))
                                {
                                    File.Delete(newFile);
                                }

                                File.Move(checkPath, newFile);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogError(ex);
                            }
                        }
                    }
                }
            }

            //refresh commands
            InstallUpdateCommand.RaiseCanExecuteChanged();
        }

        //Download files in files to update
        public void DownloadFiles()
        {
            // Counter for the "(n/total)" status text, starting at 1.
            var filecount = 1;
            // Overall progress restarts at zero; CurrentTotalDownloadSize keeps the value
            // PerformUpdate computed.
            CurrentTotalBytesDownloaded = 0;

            // Only labels the source in the status text. A value outside 0 to 2 prints nothing
            // here, although the same value indexes DORTEVELResourceUrls below.
            switch (DortevelModel.DortevelPayload.Config.ClientSource)
            {
                case 0:
                    AddToStatus($"Source: DORTEVEL ({DortevelModel.DortevelPayload.Config.ClientSource})");
                    break;
                case 1:
                    AddToStatus($"Source: DO ({DortevelModel.DortevelPayload.Config.ClientSource})");
                    break;
                case 2:
                    AddToStatus($"Source: DO-CDN ({DortevelModel.DortevelPayload.Config.ClientSource})");
                    break;
            }

            foreach (var file in FilesToUpdate)
            {
                // The remote path uses forward slashes, so Data\art.mul becomes
                // <base>/Data/art.mul. For beta, the "/client" segment of the base is replaced
                // with "/beta".
                var sourcePath = $"{DORTEVELResourceUrls[DortevelModel.DortevelPayload.Config.ClientSource]}/{file.Name.Replace("\\", "/")}";
                if (SelectedRelease == 1)
                {
                    sourcePath = $"{DORTEVELResourceUrls[DortevelModel.DortevelPayload.Config.ClientSource].Replace("/client", "/beta")}/{file.Name.Replace("\\", "/")}";
                }

                // The local path is built from file.ToString(), while the remote one uses
                // file.Name.
                var fileName = Path.Combine(DortevelPath, file.ToString());

                try
                {
                    // Rejects payload entries that resolve outside DortevelPath; the throw is
                    // caught below like any other download error.
                    if (!IsWithinFolder(DortevelPath, fileName))
                    {
                        throw new InvalidOperationException($"File path is outside of install folder: {file}");
                    }

                    //Files and directory structure has already been QA'd
                    AddToStatus($"Downloading {file} ({filecount}/{FilesToUpdate.Count})");

                    //Check directory
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    }

                    //Update progress
                    DownloadFileHttpClient(sourcePath, fileName);

                    //Update progress
                    CurrentProgress = 0;

                    // After each file, total progress advances by that file's payload size; for
                    // example, after 30 of 120 MB the overall bar reads 25.
                    CurrentTotalBytesDownloaded += file.Size;
                    CurrentTotalDownloadedProgress = CurrentTotalDownloadSize > 0 ? ((double)CurrentTotalBytesDownloaded / CurrentTotalDownloadSize) * 100 : 0;
                }
                catch (Exception ex)
                {
                    // A failed file is logged and reported, and the loop moves on to the next one.
                    // It is not retried and not added to the total.
                    LogHelper.LogError(ex.Message);
                    AddToStatus("error " + ex.Message);
                }

                filecount++;
            }

            // The list is cleared even when some files failed, so a later check has to find those
            // files again.
            FilesToUpdate.Clear();

            CurrentProgress = 0;
            CurrentProgressString = string.Empty;
            CurrentSizeString = string.Empty;
        }

        //Use http client instead of webclient
        public void DownloadFileHttpClient(string url, string destination)
        {
            // Blocks the calling thread until HttpClientHelper finishes; progress events update
            // the per-file and total texts as bytes arrive.
            using (var client = new HttpClientHelper(url, destination))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    CurrentProgress = progressPercentage;
                    CurrentProgressString = $"{progressPercentage}%";

                    // The total line uses CurrentTotalBytesDownloaded, which counts only finished
                    // files, so it does not change while the current file downloads.
                    CurrentTotalDownloadedString = FileManagementHelper.GetSizeString(CurrentTotalBytesDownloaded) + " of " + FileManagementHelper.GetSizeString(CurrentTotalDownloadSize);

                    CurrentSizeString = "Current: " + FileManagementHelper.GetSizeString(totalBytesDownloaded) + " of " + FileManagementHelper.GetSizeString(totalFileSize) + "\nTotal: " + CurrentTotalDownloadedString;
                };

                //Wait for the download; a failed one throws here, for the caller to report
                client.StartDownload().GetAwaiter().GetResult();
            }
        }

        //Download using webclient
        public void DownloadFile(Uri uri, string destination)
        {
            // WebClient variant. DownloadFileAsync starts with syncObject as its user state, and
            // Monitor.Wait releases the lock and blocks until HandleDownloadComplete pulses that
            // same object.
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += HandleDownloadProgress;
                client.DownloadFileCompleted += HandleDownloadComplete;

                var syncObject = new object();
                lock (syncObject)
                {
                    client.DownloadFileAsync(uri, destination, syncObject);
                    System.Threading.Monitor.Wait(syncObject);
                }
            }
        }

        /// <summary>
        /// Handler for completion of file download
        /// </summary>
        public void HandleDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // Locks the user state that DownloadFile passed, as Monitor.Pulse requires, and wakes
            // the waiting caller.
            lock (e.UserState)
            {
                //unblock the thread
                System.Threading.Monitor.Pulse(e.UserState);
            }
        }

        /// <summary>
        /// Handler for download progress events
        /// </summary>
        public void HandleDownloadProgress(object sender, DownloadProgressChangedEventArgs args)
        {
            CurrentProgress = args.ProgressPercentage;
            CurrentProgressString = string.Format("{0}%", args.ProgressPercentage);

            CurrentTotalDownloadedString = FileManagementHelper.GetSizeString(CurrentTotalBytesDownloaded) + " of " + FileManagementHelper.GetSizeString(CurrentTotalDownloadSize);

            // Same text layout as the progress callback in DownloadFileHttpClient, filled from
            // WebClient's byte counts.
            CurrentSizeString = "Current: " + FileManagementHelper.GetSizeString(args.BytesReceived) + " of " + FileManagementHelper.GetSizeString(args.TotalBytesToReceive) + "\nTotal: " + CurrentTotalDownloadedString;
        }

        /// <summary>
        /// Replaces the static model, then loads the payload from the primary URL, falling back to
        /// the backup URL on any failure. When SelectedRelease is 1, the beta payload is chosen by
        /// replacing "payload.json" with "payload-beta.json".
        /// </summary>
        public void UpdatePayload()
        {
            //Update model
            _dortevelModel = new DortevelModel();

            //Attempt to download new payload
            var url = DORTEVELUpdateUrls[0];
            //Check for beta
            try
            {
                DortevelModel.UpdateModel(SelectedRelease == 1 ? url.Replace("payload.json", "payload-beta.json") : url);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);

                AddToStatus("Unable to get payload from shard-host.example, trying backup..");

                //First error encountered, try backup
                url = DORTEVELUpdateUrls[1];
                //Check for beta
                try
                {
                    DortevelModel.UpdateModel(SelectedRelease == 1 ? url.Replace("payload.json", "payload-beta.json") : url);
                }
                catch (Exception backupEx)
                {
                    LogHelper.LogError(backupEx);
                    AddToStatus("Unable to pull from backup, is your connection down?");
                    // Rethrows the backup failure to the caller, where the constructor's catch or
                    // the install worker's catch handles it.
                    throw;
                }
            }
        }

        #endregion

        /// <summary>
        /// Appends to StatusText: emptyLine adds a blank line first, lineBreak ends the text with a
        /// newline, and log writes the text to the log without those newlines. For example,
        /// "Connecting.. " with lineBreak false followed by "done" shows "Connecting.. done" on one
        /// line.
        /// </summary>
        private void AddToStatus(string str, bool lineBreak = true, bool log = true, bool emptyLine = false)
        {
            if (emptyLine)
            {
                StatusText += "\n";
            }

            StatusText = $"{StatusText}{str}{((lineBreak) ? "\n" : string.Empty)}";

            if (log) { LogHelper.LogInfo(str); }
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // An empty base folder falls back to the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps sibling folders out: with base C:\Game, the path
            // C:\GameData\x fails the prefix test while C:\Game\Data\x passes.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            // GetFullPath resolves ".." first, so C:\Game\..\x becomes C:\x and is rejected. The
            // comparison ignores case.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #region Advanced Settings Dialogs

        /// <summary>
        /// Built on first use. A parameter of "DISPATCHER_THREAD" runs the dialog action inline;
        /// any other value, including null, runs it on a new task through
        /// PerformDialogCoordinatorAction.
        /// </summary>
        public ICommand ShowAdvancedTabCmd => this._showAdvancedTabCmd ?? (_showAdvancedTabCmd = new SimpleCommand
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowAdvancedQuestion((string)x), (string)x == "DISPATCHER_THREAD")
        });

        Action ShowAdvancedQuestion(string startingThread)
        {
            // Asks one random question from a fixed set. A case-insensitive match with the stored
            // answer shows the advanced tab, and any other answer hides it.
            return () =>
            {
                //Do a diffilcult question for iolo
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "OK",
                    NegativeButtonText = "Cancel",
                    
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                };

                //List of possible awnsers
                var qAndA = new Dictionary<string, string>();

                qAndA.Add("How wert the headlesses produced?", "Wizard");
                qAndA.Add("What valued item canst one find near the spawning grounds of Hydras?", "Nightshade Mushroom");
                qAndA.Add("What art reapers remnants of?", "Enchanted Forest");
                qAndA.Add("How canst one fend off Rotworms?", "Torch");
                qAndA.Add("How doth Sea Serpents attack?", "Fireballs");
                qAndA.Add("Where hath images of the Silver Serpent been seen?", "Tomb walls");
                qAndA.Add("How doth giant squids cruch their prey?", "Beak");
                qAndA.Add("What part of the tangle vine doth put one to sleep?", "Pod");
                qAndA.Add("What doth Trolls lack?", "Endurance");
                qAndA.Add("What creature art wisps oft mistaken for?", "Firefly");


                //Get random question
                Random rnd = new Random();
                // Both ElementAt calls use the same index on a dictionary that does not change in
                // between, so the question and its answer stay paired.
                var rndIndex = rnd.Next(qAndA.Count);

                var result =_dialogCoordinator.ShowInputAsync(this, "Iolo asks..", qAndA.ElementAt(rndIndex).Key, mySettings);
                // Waits on the dialog task with .Result, so the thread running this action is
                // blocked until the user answers.
                var input = result.Result;

                if (!input.Equals(qAndA.ElementAt(rndIndex).Value, StringComparison.OrdinalIgnoreCase))
                {
                    TabVisibility = Visibility.Collapsed;
                }
                else
                {
                    TabVisibility = Visibility.Visible;
                }
            };
        }

        public ICommand ShowNewAccountDialogCommand => this._showNewAccountDialogCommand ?? (_showNewAccountDialogCommand = new SimpleCommand
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowNewAccountMessage((string)x), (string)x == "DISPATCHER_THREAD")
        });

        Action ShowNewAccountMessage(string startingThread)
        {
            return () =>
            {

                var loginSettings = new LoginDialogSettings
                {
                    AffirmativeButtonText = "OK",
                    NegativeButtonText = "Cancel",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                    EnablePasswordPreview = true
                };

                // Blocks until the dialog closes; an account is stored only if a result with a
                // non-empty username comes back.
                LoginDialogData result = _dialogCoordinator.ShowLoginAsync(this, "Setup New Account", "This feature will optionally auto-populate your account and password when launching ClassicUO.\n\nEnter the name of your account and optionally, if you want the password to auto-populate as well, your password.\n", loginSettings).Result;

                if (result != null && !string.IsNullOrEmpty(result.Username))
                {
                    // A given password is encrypted through ClassicUOHelper.Encrypt; an empty
                    // password is stored as an empty string.
                    VallaLiaHelper.AddAccount(
                        new DortevelAccount
                        {
                            Username = result.Username,
                            EncPassword = string.IsNullOrEmpty(result.Password) ? string.Empty : ClassicUOHelper.Encrypt(result.Password)
                        });

                    //Refresh account list
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The list changes go through the UI dispatcher, because the bound
                        // collection is updated from whichever thread runs this action. The new
                        // account, which is last in the list, becomes selected.
                        LoadAccountsList();

                        if (DORTEVELAccounts.Count > 0)
                        {
                            SelectedDORTEVELAccount = DORTEVELAccounts.Count - 1;
                        }
                    });
                }
            };
        }

        public ICommand ShowInstallDialogCommand => this._showInstallDialogCommand ?? (_showInstallDialogCommand = new SimpleCommand
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowInstallMessage((string)x), (string)x == "DISPATCHER_THREAD")
        });

        Action ShowInstallMessage(string startingThread)
        {
            return () =>
            {

                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                };

                // Any result other than No, not only Yes, starts the install worker.
                MessageDialogResult result = _dialogCoordinator.ShowMessageAsync(this, "Install UO:Renaissance", "Would you like to download and install UO:Renaissance?", MessageDialogStyle.AffirmativeAndNegative, mySettings).Result;

                if (result != MessageDialogResult.Negative)
                {
                    DoInstallUpdate();
                }
            };
        }

        public ICommand ShowUpdateDialogCommand => this._showUpdateDialogCommand ?? (_showUpdateDialogCommand = new SimpleCommand
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowUpdateMessage((string)x), (string)x == "DISPATCHER_THREAD")
        });

        Action ShowUpdateMessage(string startingThread)
        {
            return () =>
            {

                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                };

                // While _suppressUpdateDialog is set, the dialog is skipped and the answer counts
                // as Yes.
                var result = !_suppressUpdateDialog ? _dialogCoordinator.ShowMessageAsync(this, "Update UO:Renaissance", "An update is available for UO:Renaissance. Would you like to download the updated client files?", MessageDialogStyle.AffirmativeAndNegative, mySettings).Result : MessageDialogResult.Affirmative;

                //Update
                if (result == MessageDialogResult.Affirmative)
                {
                    // With no file list yet, as when the startup timer fires, the next prompt is
                    // suppressed and the install/update worker starts. Its update path finds the
                    // files and calls this command again, and that second call downloads without
                    // asking.
                    if (FilesToUpdate == null || FilesToUpdate.Count == 0)
                    {
                        _suppressUpdateDialog = true;
                        //New client files available, check payload
                        DoInstallUpdate();
                    }
                    else
                    {
                        AddToStatus($"Found {FilesToUpdate.Count} mis-matched or missing files");

                        //Deltas
                        AddToStatus("Starting download/update process..");

                        //Do downloading
                        DownloadFiles();

                        AddToStatus(
                            VallaLiaHelper.GetDortevelVersion().Equals("0.0.0.0")
                                ? "Error: Unable to verify latest DORTEVEL version, can't read uorversion.txt"
                                : $"You are running the latest version of UO:Renaissance v{VallaLiaHelper.GetDortevelVersion()}", true, true, true);

                        // The next call will show the prompt again.
                        _suppressUpdateDialog = false;
                    }
                }
                else
                {
                    //No update
                    _dialogCoordinator.ShowMessageAsync(this, "Update UO:Renaissance", "You may experience in-game issues if you aren't running the latest version of UO:Renaissance. You will be reminded next time you open the launcher.", MessageDialogStyle.Affirmative);

                    // The reminder dialog is not awaited, so the status line is added straight
                    // away.
                    AddToStatus("Skipping update. If you experience issues in-game, reopen the launcher and update", true, true, true);
                }

                //Clear delta list
                FilesToUpdate.Clear();
            };
        }

        public ICommand ShowApplyModsDialogCommand => this._showApplyModsCommand ?? (_showApplyModsCommand = new SimpleCommand
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowApplyModsMessage((string)x), (string)x == "DISPATCHER_THREAD")
        });

        Action ShowApplyModsMessage(string startingThread)
        {
            return () =>
            {

                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                };

                // Blocks until the user answers; only Yes starts the mod worker.
                MessageDialogResult result = _dialogCoordinator.ShowMessageAsync(this, "Art and Gump Mods", "Do you want to apply the selected art and/or gump mods?\n\nDepending on your computer, the process may take a few moments.\n\nTo revert your changes at any time, click 'Install' and it will download the default non-modded art and gump files", MessageDialogStyle.AffirmativeAndNegative, mySettings).Result;

                //Apply selected mods
                if (result == MessageDialogResult.Affirmative)
                {
                    //Create worker
                    var worker = new BackgroundWorker();
                    worker.DoWork += ApplySelectedMods;
                    worker.RunWorkerCompleted += ApplySelectedModsCompleted;
                    worker.RunWorkerAsync();
                }
            };
        }

        /// <summary>
        /// Runs the action on a new task unless runInMainThread is true, in which case it runs on
        /// the calling thread. The dialog actions wait on their tasks with .Result, so this choice
        /// decides which thread blocks.
        /// </summary>
        static void PerformDialogCoordinatorAction(Action action, bool runInMainThread)
        {
            if (!runInMainThread)
            {
                Task.Factory.StartNew(action);
            }
            else
            {
                action();
            }
        }

        #endregion
    }
}
