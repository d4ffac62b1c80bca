/*
 * Keeps the main window's state: the selected tab, language, theme, busy flag, a flag for whether
 * the game process is running, and a list of pending updates. A half-second timer polls for the
 * game process and, when Discord integration is on, starts or shuts down rich presence. Setting
 * the flag reloads saves when the game exits. Switching tabs starts the matching view model's Init
 * on a background task. CheckUpdate refreshes the Game.ini and Graphics.ini settings files from
 * cloud storage, then adds configurator and game updates to Updates on the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Infrastructures.UI;
using LostAlphaConfigurator.Models;
using LostAlphaConfigurator.Models.Cloud;
using LostAlphaConfigurator.Models.Update;
using LostAlphaConfigurator.Readers;
using LostAlphaConfigurator.Services;
using LostAlphaConfigurator.ViewModels.Base;
using Language = LostAlphaConfigurator.Infrastructures.Language;

namespace LostAlphaConfigurator.ViewModels
{
    public sealed class MainViewModel: BaseViewModel
    {

        #region Fields

        /// <summary>
        /// Read and written only through CurrentTab, whose setter starts initialization of the
        /// selected tab.
        /// </summary>
        Tabs                            m_currentTab;
        /// <summary>
        /// Volatile because the timer callback writes it from a thread-pool thread while the UI
        /// reads it.
        /// </summary>
        volatile bool                   m_gameLaunched;
        private bool                    m_isBusy;
        private Language                m_language;
        private Theme                   m_theme;
        private ObservableCollection<BaseUpdate>    m_updates;
        private readonly string m_clientId = "YOUR_DISCORD_CLIENT_ID";
        private bool m_discordInitialized = false;
        /// <summary>
        /// Built each time the game is first seen running, and sent to Discord right after
        /// initialization.
        /// </summary>
        private DiscordRpc.RichPresence m_presence;
        /// <summary>
        /// Bound to the update popup; RaiseUpdates can only clear it, never set it.
        /// </summary>
        private bool m_isOpenUpdatePopup = false;

        #endregion

        #region Commands

        public ICommand    ChangeLanguageCommand       { get; }
        public ICommand    ChangeThemeCommand          { get; }
        public ICommand    CloseCommand                { get; }
        public ICommand    MaximizeCommand             { get; }
        public ICommand    MinimizeCommand             { get; }
        public ICommand    RestoreCommand              { get; }

        #endregion

        #region Constructors

        public MainViewModel()
        {
            // The poll period is 500 ms, so the launched state and Discord presence may trail the
            // real process by up to half a second.
            Timer processTimer = new Timer(500)
            {
                AutoReset = true
            };

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this handler and the
            // setters it calls run off the UI thread.
            processTimer.Elapsed += (p_sender, p_args) =>
            {
                // The flag is true as long as at least one process with this name exists.
                GameLaunched = Process.GetProcessesByName("XR_3DA").Any();

                if (IoC.LaunchConfigViewModel.DiscordIntegration)
                {
                    // The initialized flag makes Discord start only once per game session rather
                    // than on every tick.
                    if (GameLaunched && !m_discordInitialized)
                    {
                        // The difficulty value from the user settings is the small image key, and
                        // its localized form is both the image text and the details line.
                        m_presence = new DiscordRpc.RichPresence()
                        {
                            largeImageKey = "logo",
                            smallImageKey = IoC.UserLtxService.GetValue("g_game_difficulty"),
                            smallImageText = GetStatus(IoC.UserLtxService.GetValue("g_game_difficulty")),
                            details = GetStatus(IoC.UserLtxService.GetValue("g_game_difficulty")),

                            startTimestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds
                        };
                        m_discordInitialized = true;
                        DiscordRpc.EventHandlers eventHandlers = new DiscordRpc.EventHandlers();
                        DiscordRpc.Initialize(m_clientId, ref eventHandlers, true);
                        DiscordRpc.UpdatePresence(m_presence);
                    }
                    else if (!GameLaunched && m_discordInitialized)
                    {
                        m_discordInitialized = false;
                        DiscordRpc.Shutdown();
                    }
                }

                // Raised on every tick, even when the value has not changed.
                RaisePropertyChanged("GameLaunched");
            };
            processTimer.Start();

            // Starts empty; CheckUpdate adds to it, and RaiseUpdates re-announces it.
            Updates = new ObservableCollection<BaseUpdate>();

            CloseCommand = new RelayCommand(() =>
            {
                SystemCommands.CloseWindow(Application.Current.MainWindow);
            });
            MaximizeCommand = new RelayCommand(() =>
            {
                SystemCommands.MaximizeWindow(Application.Current.MainWindow);
            });
            RestoreCommand = new RelayCommand(() =>
            {
                SystemCommands.RestoreWindow(Application.Current.MainWindow);
            });
            MinimizeCommand = new RelayCommand(() =>
            {
                SystemCommands.MinimizeWindow(Application.Current.MainWindow);
            });
            // Both commands only forward their parameter to the property setter, which does the
            // real work.
            ChangeLanguageCommand = new RelayCommand<Language>(ChangeLanguageExecute);
            ChangeThemeCommand = new RelayCommand<Theme>(ChangeThemeExecute);
        }
        /// <summary>
        /// Builds text of the form "&lt;Difficulty label&gt;: &lt;level&gt;"; for example
        /// "gd_veteran" adds the localized Difficulty.Veteran string after the colon. An unknown or
        /// null difficulty leaves only the label and ": ".
        /// </summary>
        private string GetStatus(string p_difficulty)
        {
            string status = string.Empty;

            status += LocalizationHelper.GetLocalizationString("Difficulty");
            status += ": ";

            switch (p_difficulty)
            {
                case "gd_novice":
                {
                    status += LocalizationHelper.GetLocalizationString("Difficulty.Novice");
                    break;
                }
                case "gd_stalker":
                {
                    status += LocalizationHelper.GetLocalizationString("Difficulty.Stalker");
                    break;
                }
                case "gd_veteran":
                {
                    status += LocalizationHelper.GetLocalizationString("Difficulty.Veteran");
                    break;
                }
                case "gd_master":
                {
                    status += LocalizationHelper.GetLocalizationString("Difficulty.Master");
                    break;
                }
            }

            return status;
        }
        #endregion

        #region Properties

        public Tabs CurrentTab
        {
            get => m_currentTab;
            set
            {
                // Set returns true only when the value actually changes, so selecting the current
                // tab again does not re-run any Init.
                if (Set(ref m_currentTab, value, "CurrentTab"))
                {
                    switch (value)
                    {
                        case Tabs.LaunchTab:
                        {
                            // The Init calls run on the thread pool and are not awaited, so the
                            // setter returns before they finish, and their exceptions do not reach
                            // this setter.
                            Task.Run(() =>
                            {
                                IoC.LaunchConfigViewModel.Init();
                            });
                            // The launch tab initializes the mods view model as well as its own.
                            Task.Run(() =>
                            {
                                IoC.ModsViewModel.Init();
                            });
                                break;
                        }
                        case Tabs.ModsTab:
                        {
                            Task.Run(() =>
                            {
                                IoC.ModsViewModel.Init();
                            });
                            break;
                        }
                        case Tabs.GameTab:
                        {
                            Task.Run(() =>
                            {
                                IoC.GameViewModel.Init();
                            });
                            break;
                        }
                        case Tabs.GraphicsTab:
                        {
                            Task.Run(() =>
                            {
                                IoC.GraphicsViewModel.Init();
                            });
                            break;
                        }
                        default:
                            // This is reached only after Set has already stored the new value.
                            throw new ArgumentOutOfRangeException(nameof(value), value, null);
                    }
                }
            }
        }

        public bool IsOpenUpdatePopup
        {
            get => m_isOpenUpdatePopup;
            set => Set(ref m_isOpenUpdatePopup, value, "IsOpenUpdatePopup");
        }
        public bool GameLaunched
        {
            get => m_gameLaunched;
            set
            {
                // The work below runs only when the flag changes.
                if (Set(ref m_gameLaunched, value, "GameLaunched"))
                {
                    if (!value || !IoC.LaunchConfigViewModel.ForceClose)
                    {
                        if (!value)
                        {
                            // Only a change to false reloads the saves; the task is not awaited,
                            // so the timer thread does not wait for it.
                            _ = IoC.LaunchConfigViewModel.LoadSavesAsync().ConfigureAwait(true);
                        }
                    }
                }
            }
        }
        public bool IsBusy
        {
            get => m_isBusy;
            set => Set(ref m_isBusy, value, "IsBusy");
        }
        public Language Language
        {
            get { return m_language; }
            set
            {
                // Localization switches first, so the Refresh calls that follow read the new
                // language's strings. They run one after another on the caller's thread.
                if (Set(ref m_language, value, "Language"))
                {
                    LocalizationHelper.ChangeLanguage(value);
                    IoC.LaunchConfigViewModel.Refresh();
                    IoC.ModsViewModel.Refresh();
                    IoC.GameViewModel.Refresh();
                    IoC.GraphicsViewModel.Refresh();
                }
            }
        }
        public Theme Theme
        {
            get { return m_theme; }
            set
            {
                if (Set(ref m_theme, value, "Theme"))
                {
                    // The theme is applied only when the value changes.
                    UiHelper.ChangeTheme(value);

                }
            }

        }
        public ObservableCollection<BaseUpdate> Updates
        {
            get => m_updates;
            set => Set(ref m_updates, value, "Updates");
        }
        #endregion

        #region Private members

        public void RaiseUpdates()
        {
            RaisePropertyChanged("Updates");

            // The &= keeps the popup open only if it was open and at least one update remains; an
            // empty list closes it.
            IsOpenUpdatePopup &= Updates.Count > 0;
        }
        private void ChangeLanguageExecute(Language p_language)
        {
            Language = p_language;
        }
        private void ChangeThemeExecute(Theme p_theme)
        {
            Theme = p_theme;
        }
        /// <summary>
        /// Async void, so callers cannot await it. An exception outside the try block below is not
        /// returned to any caller.
        /// </summary>
        public async void CheckUpdate()
        {
            // Without an internet connection the method returns before anything is logged or
            // downloaded.
            bool isInternetAvailable = await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false);

            if (!isInternetAvailable)
            {
                return;
            }

            // All update work runs on the thread pool; only the changes to Updates are marshalled
            // back through UiHelper.ExecuteAsync.
            await Task.Run(async () =>
            {
                IoC.LogFactory.Log("Check for update...", LogLevel.Informative);

                UpdateService updateService = new UpdateService();
                UpdateInfo l_updateInfo = await updateService.CheckUpdateAsync()
                    .ConfigureAwait(false);

                // With no update info, nothing is checked and Updates is not raised.
                if (l_updateInfo == null)
                {
                    return;
                }

                try
                {
                    using (HttpClient l_client = new HttpClient())
                    { 
                        Version l_gameConfigVersion = new Version(0, 0, 0, 0);

                        if (File.Exists("Game.ini"))
                        {
                            IniReader l_iniReader = new IniReader("Game.ini");
                            await l_iniReader.ReadAsync()
                                .ConfigureAwait(false);

                            if (l_iniReader.Contain("Info", "Version"))
                            {
                                // A value that cannot be parsed throws. The catch below logs it
                                // and skips the rest of the settings refresh, but the configurator
                                // and game checks still run.
                                l_gameConfigVersion = Version.Parse(l_iniReader.GetValue("Info", "Version"));
                            }
                        }

                        if (l_gameConfigVersion < l_updateInfo.GameConfigVersion)
                        {
                            FileLinkModel l_fileInfo = await Cloud.PCloud.GetFileLinkAsync("/Game.ini")
                                .ConfigureAwait(false);
                            // The download URL is built from the first host in the link and the
                            // file path.
                            string l_gameConfigData = await l_client.GetStringAsync($"https://{l_fileInfo.Hosts[0]}{l_fileInfo.Path}")
                                .ConfigureAwait(false);

                            // The download replaces the local file in the working directory.
                            File.WriteAllText("Game.ini", l_gameConfigData);
                        }

                        // Same rules as for Game.ini, applied to the graphics settings file.
                        Version l_graphicsConfigVersion = new Version(0, 0, 0, 0);
                        if (File.Exists("Graphics.ini"))
                        {
                            IniReader l_iniReader = new IniReader("Graphics.ini");
                            await l_iniReader.ReadAsync()
                                .ConfigureAwait(false);

                            if (l_iniReader.Contain("Info", "Version"))
                            {
                                l_graphicsConfigVersion = Version.Parse(l_iniReader.GetValue("Info", "Version"));
                            }
                        }

                        if (l_graphicsConfigVersion < l_updateInfo.GraphicsConfigVersion)
                        {
                            FileLinkModel l_fileInfo = await Cloud.PCloud.GetFileLinkAsync("/Graphics.ini")
                                .ConfigureAwait(false);
                            string l_graphicsConfigData = await l_client.GetStringAsync($"https://{l_fileInfo.Hosts[0]}{l_fileInfo.Path}")
                                .ConfigureAwait(false);

                            File.WriteAllText("Graphics.ini", l_graphicsConfigData);
                        }
                    }
                }
                catch (Exception l_exception)
                {
                    IoC.LogFactory.Log($"Cannot update the settings files: {l_exception.Message}", LogLevel.Warning, nameof(CheckUpdate));
                }

                // The running configurator's assembly version is compared with the published one.
                if (Assembly.GetExecutingAssembly().GetName().Version < l_updateInfo.ConfiguratorVersion)
                {
                    IoC.LogFactory.Log("Found update for configurator...", LogLevel.Informative);
                    await UiHelper.ExecuteAsync(() =>
                    {
                        // ObservableCollection is bound to the UI, so the add is run through
                        // UiHelper rather than on this thread.
                        Updates.Add(new ConfiguratorUpdate(l_updateInfo.ConfiguratorVersion));
                    })
                    .ConfigureAwait(false);
                }
                else
                {
                    IoC.LogFactory.Log("No update found for configurator...", LogLevel.Informative);
                }

                Version l_gameVersion = GameHelper.GetInstalledGameVersion();

                // A null version is treated as "game not installed", and no game update is
                // offered.
                if (l_gameVersion != null && l_gameVersion < l_updateInfo.GameVersion)
                {
                    IoC.LogFactory.Log("Found update for game...", LogLevel.Informative);
                    // The patch cache file name includes the target version, so a cached patch for
                    // another version is not found.
                    string l_filePath = Path.Combine(PathHelper.Cache, $"STALKER_LostAlpha_DC_Patch_v{l_updateInfo.GameVersion}.exe");
                    bool l_isDownloaded = File.Exists(l_filePath);

                    if (l_isDownloaded)
                    {
                        // The patch counts as downloaded only if the file exists and its hash
                        // equals the published hash in lower case.
                        string l_expectedHash = l_updateInfo.GameHash.ToLowerInvariant();
                        string l_currentHash = await HashHelper.GetFileHashAsync(l_filePath).ConfigureAwait(false);
                        l_isDownloaded = l_expectedHash == l_currentHash;
                    }

                    await UiHelper.ExecuteAsync(() =>
                    {
                        Updates.Add(new GameUpdate(l_updateInfo.GameVersion	)
                        {
                            IsDownloaded = l_isDownloaded
                        });
                    })
                    .ConfigureAwait(false);
                }
                else
                {
                    IoC.LogFactory.Log("No update found for game...", LogLevel.Informative);
                }
            })
            .ConfigureAwait(false);

            // Because of ConfigureAwait(false), this notification may be raised off the UI thread.
            RaisePropertyChanged("Updates");
        }
        #endregion

    }
}
