/*
 * Backs the launch tab: it finds saved games, keeps their list in step with the save folder, and
 * starts the game with arguments built from the launch options. Init runs once and must come
 * first. It probes the developer tools and Discord, loads the saves, then starts a folder watcher.
 * The watcher queues created or changed paths in a shared, locked list that Refresh later reads,
 * reloads everything on a rename and removes deleted saves directly. The game launch commands end
 * in RunGame, while RunFromMixedCommand starts a tool from bins_mixed on its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LostAlphaConfigurator.Cloud;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models;
using LostAlphaConfigurator.Models.Cloud;
using LostAlphaConfigurator.Readers;
using LostAlphaConfigurator.Services;
using static LostAlphaConfigurator.Services.IoC;
using LostAlphaConfigurator.ViewModels.Base;
using LostAlphaConfigurator.Views.Windows;

namespace LostAlphaConfigurator.ViewModels
{
    public class LaunchConfigViewModel : BaseViewModel
    {
        #region Fields

        private bool m_autoClose;
        private bool m_canLaunchSdk;
        private bool m_debugEngine;
        private bool m_debugExeExist;
        private bool m_developerArg;
        private bool m_developerMode;
        private bool m_directSound;
        private bool m_discordIntegration;
        private bool m_discordIsInstalled;
        private bool m_forceClose;
        /// <summary>
        /// Starts true, so the view shows busy until Init finishes and clears it.
        /// </summary>
        private bool m_isBusy = true;
        private bool m_isInitialized;
        private bool m_noSaves;
        /// <summary>
        /// Holds full paths reported by the folder watcher until Refresh re-reads them. The
        /// watcher's threads and Refresh share it, so every access locks on the list itself.
        /// Entries can repeat and need not be .sav files.
        /// </summary>
        private readonly List<string> m_savedForUpdate;
        private ObservableCollection<SaveGame> m_saveGames;
        private SaveGame m_selectedSaveGame;
        private bool m_sMap8K;
        private bool m_ssTga;

        #endregion

        #region Commands

        public ICommand DeleteGameSaveCommand { get; }
        public ICommand RunFromMixedCommand { get; }
        public ICommand RunGameCommand { get; }
        public ICommand RunGameFromLastSaveCommand { get; }
        public ICommand RunGameFromSelectedSaveCommand { get; }
        public ICommand RunGameOnTestLocationCommand { get; }
        public ICommand RunNewGameCommand { get; }

        #endregion

        #region Properties

        public bool AutoClose
        {
            get => m_autoClose;
            set => Set(ref m_autoClose, value, nameof(AutoClose));
        }

        public bool CanLaunchSdk
        {
            get => m_canLaunchSdk;
            set => Set(ref m_canLaunchSdk, value, nameof(CanLaunchSdk));
        }

        public bool DebugEngine
        {
            // Reads true only when DeveloperArg is also on. The setter stores true only if the
            // debug executable exists, so asking for it without that file leaves it false. RunGame
            // and every launch CanExecute pick the debug or release executable from this value.
            get => m_debugEngine && DeveloperArg;
            set => Set(ref m_debugEngine, value && File.Exists(PathHelper.GameDebugExeFile), nameof(DebugEngine));
        }

        public bool DebugExeExist
        {
            get => m_debugExeExist;
            set => Set(ref m_debugExeExist, value, nameof(DebugExeExist));
        }

        public bool DeveloperArg
        {
            get => m_developerArg;
            set => Set(ref m_developerArg, value, nameof(DeveloperArg));
        }

        public bool DeveloperMode
        {
            // Gated by DeveloperArg, like DebugEngine and SMap8K. The stored choice is kept, but
            // it reads as false and adds no -developer flag while DeveloperArg is off.
            get => m_developerMode && DeveloperArg;
            set => Set(ref m_developerMode, value, nameof(DeveloperMode));
        }

        public bool DirectSound
        {
            get => m_directSound;
            set => Set(ref m_directSound, value, nameof(DirectSound));
        }

        public bool DiscordIntegration
        {
            get => m_discordIntegration;
            set
            {
                // Switching on is not a plain assignment. CheckDiscordIntegration decides the
                // stored value and may show a prompt and download a library first, so this setter
                // can block. Switching off always stores false.
                if (value)
                {
                    Set(ref m_discordIntegration, CheckDiscordIntegration(), nameof(DiscordIntegration));
                    return;
                }

                Set(ref m_discordIntegration, false, nameof(DiscordIntegration));
            }
        }

        public bool DiscordIsInstalled
        {
            get => m_discordIsInstalled;
            private set => Set(ref m_discordIsInstalled, value, nameof(DiscordIsInstalled));
        }

        public bool ForceClose
        {
            get => m_forceClose;
            set => Set(ref m_forceClose, value, nameof(ForceClose));
        }

        public bool IsBusy
        {
            get => m_isBusy;
            set => Set(ref m_isBusy, value, nameof(IsBusy));
        }

        public bool IsInitialized
        {
            get => m_isInitialized;
            private set => Set(ref m_isInitialized, value, nameof(IsInitialized));
        }

        public bool NoSaves
        {
            get => m_noSaves;
            set => Set(ref m_noSaves, value, nameof(NoSaves));
        }

        public ObservableCollection<SaveGame> SaveGames
        {
            get => m_saveGames;
            set => Set(ref m_saveGames, value, nameof(SaveGames));
        }

        public SaveGame SelectedSaveGame
        {
            get => m_selectedSaveGame;
            set => Set(ref m_selectedSaveGame, value, nameof(SelectedSaveGame));
        }

        public bool SMap8K
        {
            get => m_sMap8K && DeveloperArg;
            set => Set(ref m_sMap8K, value, nameof(SMap8K));
        }

        public bool SsTga
        {
            get => m_ssTga;
            set => Set(ref m_ssTga, value, nameof(SsTga));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Commands given a CanExecute delegate re-check executables and saves on disk each time
        /// they are queried. The delete command has none and needs a selected save.
        /// </summary>
        public LaunchConfigViewModel()
        {
            NoSaves = false;
            m_savedForUpdate = new List<string>();

            RunGameCommand = new RelayCommand(RunGameExecute, RunGameCanExecute);
            RunNewGameCommand = new RelayCommand(RunNewGameExecute, RunNewGameCanExecute);
            RunGameOnTestLocationCommand = new RelayCommand(RunGameOnTestLocationExecute, RunGameOnTestLocationCanExecute);
            RunGameFromLastSaveCommand = new RelayCommand(RunGameFromLastSaveExecute, RunGameFromLastSaveCanExecute);
            RunGameFromSelectedSaveCommand = new RelayCommand(RunGameFromSelectedSaveExecute, RunGameFromSelectedSaveCanExecute);
            DeleteGameSaveCommand = new RelayCommand(DeleteGameSaveExecute);
            RunFromMixedCommand = new RelayCommand<string>(RunFromMixedExecute, RunFromMixedCanExecute);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs only once. The field is set directly before the awaits, so a second call during
        /// loading returns at once. Developer-only probes run first, and the watcher is started
        /// only after the save list has been loaded.
        /// </summary>
        public async void Init()
        {
            if (IsInitialized)
            {
                return;
            }

            m_isInitialized = true;

            if (DeveloperArg)
            {
                DebugExeExist = File.Exists(PathHelper.GameDebugExeFile);
                CheckSdk();
            }

            DiscordIsInstalled = DiscordRpc.DiscordInstalled;
            await LoadSavesAsync().ConfigureAwait(true);

            Watch();

            // Announces completion explicitly, since the backing field already holds true from the
            // guard above, and then releases the busy state.
            IsInitialized = true;
            RaisePropertyChanged(nameof(IsInitialized));
            IsBusy = false;
        }

        /// <summary>
        /// Reads every .sav in the save folder except all.sav, in parallel. It drops saves that
        /// failed validation (ReadSave returns null) and replaces SaveGames on the UI thread,
        /// sorted newest first by file write time. A missing folder leaves SaveGames untouched, so
        /// it may stay null.
        /// </summary>
        public async Task LoadSavesAsync()
        {
            if (!Directory.Exists(PathHelper.SavedGamesFolder))
            {
                return;
            }

            var l_savePaths = Directory.GetFiles(PathHelper.SavedGamesFolder, "*.sav").AsParallel()
                .Where(p_p => Path.GetFileName(p_p) != "all.sav").ToList();
            // Counts files found before validation, so a folder holding only invalid saves still
            // reports false.
            NoSaves = l_savePaths.Count == 0;
            var l_saveGames = await Task.WhenAll(l_savePaths.Select(ReadSave)).ConfigureAwait(false);
            await UiHelper.ExecuteAsync(() => SaveGames = new ObservableCollection<SaveGame>(
                l_saveGames.Where(p_save => p_save != null).OrderByDescending(p_s => p_s.FileDate))).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies the watcher updates queued since the last call. Paths are snapshotted under the
        /// lock, read without it and merged by save name. Afterwards only the snapshot's count is
        /// removed, so paths queued during the reads stay for the next Refresh. Example: with three
        /// queued paths and a fourth added mid-read, RemoveRange(0, 3) leaves the fourth.
        /// </summary>
        public async void Refresh()
        {
            if (SaveGames == null)
            {
                return;
            }

            if ((m_savedForUpdate?.Count ?? 0) > 0)
            {
                string[] l_paths;
                lock (m_savedForUpdate)
                {
                    l_paths = m_savedForUpdate.ToArray();
                }

                (await Task.WhenAll(l_paths.Select(ReadSave)).ConfigureAwait(false)).Where(p_save => p_save != null).AsParallel().ForAll(p_saveGame =>
                {
                    UiHelper.Execute(() =>
                    {
                        // Matching by Name puts an overwritten save back at the same index instead
                        // of appending a duplicate entry.
                        var l_save = SaveGames.FirstOrDefault(p_s => p_s.Name == p_saveGame.Name);

                        if (l_save == null)
                        {
                            SaveGames.Add(p_saveGame);
                        }
                        else
                        {
                            var l_index = SaveGames.IndexOf(l_save);
                            SaveGames.RemoveAt(l_index);
                            SaveGames.Insert(l_index, p_saveGame);
                        }
                    });
                });

                // Rebuilds the collection sorted newest first by the save's Date, because the
                // merge above appended new saves at the end.
                UiHelper.Execute(() => SaveGames = new ObservableCollection<SaveGame>(SaveGames.OrderByDescending(p_s => p_s.Date)));
                NoSaves = SaveGames.Count == 0;

                lock (m_savedForUpdate)
                {
                    m_savedForUpdate.RemoveRange(0, l_paths.Length);
                }
            }

            // Even with nothing queued, each save re-raises its properties so bindings
            // re-evaluate.
            foreach (var l_save in SaveGames)
            {
                l_save.RaiseProperties();
            }
        }

        /// <summary>
        /// Checks run in order. No Discord client gives false, and an existing RPC library gives
        /// true. Without the library, no internet connection gives false. Otherwise the user is
        /// asked, and on Yes the library is fetched from the first host of the cloud file link into
        /// discord-rpc.dll in the current working directory, blocking until the copy ends.
        /// </summary>
        private bool CheckDiscordIntegration()
        {
            if (!DiscordRpc.DiscordInstalled)
            {
                return false;
            }

            if (DiscordRpc.ExistDiscordRpcDll)
            {
                return true;
            }

            if (!DiscordRpc.ExistDiscordRpcDll && !ConnectionHelper.CheckInternet())
            {
                return false;
            }

            // The default No stands unless the box returns Yes, so anything but an explicit Yes
            // skips the download.
            var l_result = MessageBoxResult.No;
            UiHelper.Execute(() => l_result = NotificationBox.Show(LocalizationHelper.GetLocalizationString("LaunchTab.DiscordIntegration.Rpc.NotDownload"),
                "Lost Alpha Configurator", MessageBoxButton.YesNo, NotificationBox.MessageBoxImage.Question));

            if (l_result != MessageBoxResult.Yes)
            {
                return false;
            }

            FileLinkModel l_link = PCloud.GetFileLink("/discord-rpc.dll", null);

            using (HttpClient l_client = new HttpClient())
            {
                using (var l_discordRpcFile = new FileStream("discord-rpc.dll", FileMode.Create))
                {
                    l_client.GetStreamAsync($"https://{l_link.Hosts[0]}{l_link.Path}").GetAwaiter().GetResult().CopyTo(l_discordRpcFile);
                }
            }

            return true;
        }

        /// <summary>
        /// Counts files matching *.*db? in the game root and *.*db* in each top-level subfolder
        /// whose path does not start with the mods folder. The SDK can be launched only when that
        /// count is zero. Neither search descends further than one level.
        /// </summary>
        private void CheckSdk()
        {
            var l_sum = Directory.GetFiles(PathHelper.GamePath, "*.*db?").Length;
            l_sum += Directory.GetDirectories(PathHelper.GamePath).AsParallel().Where(p_directory => !p_directory.StartsWith(PathHelper.ModsFolder)).Sum(p_directory => Directory.GetFiles(p_directory, "*.*db*").Length);
            CanLaunchSdk = l_sum == 0;
        }

        /// <summary>
        /// Removes the selected save's files and its list entry. The wildcard lists every file
        /// starting with the name and a dot, and the exact-name check keeps only true siblings. For
        /// a save named test, test.sav and test.dds are deleted but test.old.sav stays.
        /// </summary>
        private void DeleteGameSaveExecute()
        {
            foreach (var l_file in Directory.GetFiles(PathHelper.SavedGamesFolder, SelectedSaveGame.Name + ".*").Where(p_file => Path.GetFileNameWithoutExtension(p_file) == SelectedSaveGame.Name))
            {
                File.Delete(l_file);
            }

            SaveGames.Remove(SelectedSaveGame);
        }

        /// <summary>
        /// Returns null only when the save fails validation. A thumbnail that cannot be decoded, or
        /// a save that throws while being read, is logged, and the partly filled SaveGame is still
        /// returned.
        /// </summary>
        private async Task<SaveGame> ReadSave(string p_savePath)
        {
            var l_fileName = Path.GetFileNameWithoutExtension(p_savePath);
            SaveGame l_saveGame = new SaveGame
            {
                Name = l_fileName,
                FileDate = new FileInfo(p_savePath).LastWriteTimeUtc
            };

            var l_ddsFile = Path.Combine(PathHelper.SavedGamesFolder, $"{l_fileName}.dds");

            try
            {
                if (File.Exists(l_ddsFile))
                {
                    using (var l_stream = new FileStream(l_ddsFile, FileMode.Open, FileAccess.Read))
                    {
                        var l_ddsBytes = new byte[l_stream.Length];
                        await l_stream.ReadAsync(l_ddsBytes, 0, (int)l_stream.Length);
                        // WPF's BitmapImage can decode BMP, so the DDS thumbnail is first decoded
                        // to a GDI+ bitmap and re-encoded as BMP in memory.
                        using (Bitmap l_bitmap = DDSReader.ToBitmap(l_ddsBytes))
                        using (MemoryStream l_memory = new MemoryStream())
                        {
                            l_bitmap.Save(l_memory, ImageFormat.Bmp);
                            l_memory.Position = 0;
                            // The image is built on the UI thread so it belongs to the thread that
                            // displays it. With OnLoad, EndInit reads the whole stream, so the
                            // image keeps its pixels after the memory stream is disposed.
                            UiHelper.Execute(() =>
                            {
                                var l_bitmapImage = new BitmapImage();
                                l_bitmapImage.BeginInit();
                                l_bitmapImage.StreamSource = l_memory;
                                l_bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                l_bitmapImage.EndInit();
                                l_saveGame.Icon = l_bitmapImage;
                            });
                        }
                    }
                }
            }
            catch
            {
                LogFactory.Log($"Invalid dds file: {l_ddsFile}", LogLevel.Warning, nameof(ReadSave));
            }

            try
            {
                using (FileStream l_stream = new FileStream(p_savePath, FileMode.Open, FileAccess.Read))
                {
                    // An invalid save yields null, which both callers filter out.
                    if (!await SaveReader.ValidSaveAsync(l_stream))
                    {
                        return null;
                    }

                    LogFactory.Log($"Read save {p_savePath}", LogLevel.Debug, nameof(ReadSave));
                    await SaveReader.ReadSaveAsync(l_stream, l_saveGame);
                }
            }
            catch
            {
                LogFactory.Log($"Invalid save file: {p_savePath}", LogLevel.Informative, nameof(ReadSave));
            }

            return l_saveGame;
        }

        /// <summary>
        /// Takes a parameter such as "tool.exe -a -b". Only the file name of the first
        /// space-separated token is used, so directory parts are stripped. That file must exist in
        /// bins/bins_mixed under the game path.
        /// </summary>
        private bool RunFromMixedCanExecute(string p_obj)
        {
            if (string.IsNullOrWhiteSpace(p_obj))
            {
                return false;
            }

            var l_cleanArg = Path.GetFileName(p_obj.Split(new[]
            {
                " "
            }, StringSplitOptions.RemoveEmptyEntries)[0]);
            return l_cleanArg != null && File.Exists(Path.Combine(PathHelper.GamePath, "bins", "bins_mixed", l_cleanArg));
        }

        /// <summary>
        /// Repeats the CanExecute checks, then starts the tool with the remaining tokens joined by
        /// single spaces. For "tool.exe -x  -y" it runs bins_mixed\tool.exe with the arguments "-x
        /// -y". The runas verb with shell execute requests elevation.
        /// </summary>
        private void RunFromMixedExecute(string p_obj)
        {
            if (string.IsNullOrWhiteSpace(p_obj))
            {
                return;
            }

            var l_array = p_obj.Split(new[]
            {
                " "
            }, StringSplitOptions.RemoveEmptyEntries);
            var l_cleanArg = Path.GetFileName(l_array[0]);

            if (l_cleanArg == null || !File.Exists(Path.Combine(PathHelper.GamePath, "bins", "bins_mixed", l_cleanArg)))
            {
                return;
            }

            var l_arguments = string.Join(" ", l_array.Skip(1));
            Process l_game = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(PathHelper.GamePath, "bins", "bins_mixed", l_cleanArg),
                    WorkingDirectory = PathHelper.GamePath,
                    Arguments = l_arguments.Trim(),
                    UseShellExecute = true,
                    Verb = "runas"
                }
            };
            l_game.Start();
        }

        /// <summary>
        /// Builds the command line from fixed flags, the enabled options and the caller's extra
        /// arguments, then starts the chosen executable elevated in the game folder. Example: with
        /// DirectSound and SsTga on and no extra arguments, the result is "-noprefetch
        /// -nospawncheck -dsound -ss_tga" once the trailing space is trimmed.
        /// </summary>
        private void RunGame(string p_args)
        {
            IsBusy = true;
            StringBuilder l_arguments = new StringBuilder();
            l_arguments.Append("-noprefetch ");
            l_arguments.Append("-nospawncheck");

            if (DirectSound)
            {
                l_arguments.Append(" -dsound");
            }

            if (SMap8K)
            {
                l_arguments.Append(" -smap8192");
            }

            if (SsTga)
            {
                l_arguments.Append(" -ss_tga");
            }

            if (DeveloperMode)
            {
                l_arguments.Append(" -developer");
            }

            l_arguments.Append(" " + p_args);

            Process l_game = new Process
            {
                StartInfo =
                {
                    FileName = DebugEngine ? PathHelper.GameDebugExeFile : PathHelper.GameReleaseExeFile,
                    WorkingDirectory = PathHelper.GamePath,
                    Arguments = l_arguments.ToString().Trim(),
                    UseShellExecute = true,
                    Verb = "runas"
                }
            };
            LogFactory.Log("Running game...", LogLevel.Debug, nameof(RunGame));
            LogFactory.Log(l_game.StartInfo.FileName + " " + l_game.StartInfo.Arguments, LogLevel.Debug, nameof(RunGame));

            // A Win32Exception, such as the one raised when the elevation prompt is declined, is
            // ignored. The finally block still clears the busy flag, and with AutoClose set it
            // closes the main window whether or not the game started.
            try
            {
                l_game.Start();
            }
            catch (Win32Exception)
            {
            }
            finally
            {
                IsBusy = false;

                if (AutoClose)
                {
                    Application.Current?.MainWindow?.Close();
                }
            }
        }

        /// <summary>
        /// Every launch CanExecute tests the same executable RunGame would start, so toggling
        /// DebugEngine changes which file must exist.
        /// </summary>
        private bool RunGameCanExecute()
        {
            return File.Exists(DebugEngine ? PathHelper.GameDebugExeFile : PathHelper.GameReleaseExeFile);
        }

        private void RunGameExecute()
        {
            RunGame(string.Empty);
        }

        private bool RunGameFromLastSaveCanExecute()
        {
            // The last save's name comes from user settings under load_last_save, and a matching
            // .sav must exist in the save folder.
            var l_lastSave = UserLtxService.GetValue("load_last_save");
            return !string.IsNullOrWhiteSpace(l_lastSave) &&
                   File.Exists(Path.Combine(PathHelper.SavedGamesFolder, l_lastSave + ".sav")) &&
                   File.Exists(DebugEngine ? PathHelper.GameDebugExeFile : PathHelper.GameReleaseExeFile);
        }

        private void RunGameFromLastSaveExecute()
        {
            RunGame($"-start server({UserLtxService.GetValue("load_last_save")}/single/alife/load)");
        }

        private bool RunGameFromSelectedSaveCanExecute()
        {
            return SelectedSaveGame != null && File.Exists(DebugEngine ? PathHelper.GameDebugExeFile : PathHelper.GameReleaseExeFile);
        }

        private void RunGameFromSelectedSaveExecute()
        {
            RunGame($"-start server({SelectedSaveGame.Name}/single/alife/load)");
        }

        private bool RunGameOnTestLocationCanExecute()
        {
            return File.Exists(DebugEngine ? PathHelper.GameDebugExeFile : PathHelper.GameReleaseExeFile);
        }

        private void RunGameOnTestLocationExecute()
        {
            RunGame("-start server(ai_test/single/alife/new)");
        }

        private bool RunNewGameCanExecute()
        {
            return File.Exists(DebugEngine ? PathHelper.GameDebugExeFile : PathHelper.GameReleaseExeFile);
        }

        /// <summary>
        /// Asks for language and difficulty before a new game, and cancelling launches nothing. The
        /// settings are saved and awaited before RunGame, so the file holds the chosen values when
        /// the game starts.
        /// </summary>
        private async void RunNewGameExecute()
        {
            NewGameSettingsViewModel l_viewModel = new NewGameSettingsViewModel(UserLtxService.GetValue("language"),
                UserLtxService.GetValue("g_game_difficulty"));
            NewGameSettingsWindow l_window = new NewGameSettingsWindow(l_viewModel);

            if (l_window.ShowDialog() != true)
            {
                return;
            }

            UserLtxService.SetValue("language", l_viewModel.Language);
            UserLtxService.SetValue("g_game_difficulty", l_viewModel.Difficulty);
            await UserLtxService.SaveAsync().ConfigureAwait(true);
            RunGame("-start server(all/single/alife/new) client(localhost)");
        }

        /// <summary>
        /// Watches the save folder with no file filter. FileSystemWatcher raises its events on
        /// thread-pool threads, hence the lock around the shared queue and UiHelper for changes to
        /// the list. Created and Changed only queue paths for Refresh, Renamed reloads the whole
        /// list, and Deleted removes a matching .sav entry at once.
        /// </summary>
        private void Watch()
        {
            if (!Directory.Exists(PathHelper.SavedGamesFolder))
            {
                return;
            }

            var l_watcher = new FileSystemWatcher
            {
                Path = PathHelper.SavedGamesFolder,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.FileName
            };

            l_watcher.Created += (p_sender, p_args) => { lock (m_savedForUpdate) m_savedForUpdate.Add(p_args.FullPath); };
            l_watcher.Changed += (p_sender, p_args) => { lock (m_savedForUpdate) m_savedForUpdate.Add(p_args.FullPath); };
            l_watcher.Renamed += async (p_sender, p_args) => await LoadSavesAsync().ConfigureAwait(false);

            l_watcher.Deleted += (p_sender, p_args) =>
            {
                // Only .sav deletions change the list, so deleting a thumbnail or any other file
                // is ignored here.
                if (SaveGames == null || Path.GetExtension(p_args.Name) != ".sav")
                {
                    return;
                }

                var l_save = SaveGames.FirstOrDefault(p_s => p_s.Name == Path.GetFileNameWithoutExtension(p_args.Name));

                if (l_save != null)
                {
                    UiHelper.Execute(() => SaveGames.Remove(l_save));
                }
            };
            l_watcher.EnableRaisingEvents = true;
        }

        #endregion
    }
}
