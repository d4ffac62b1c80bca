/*
 * Builds and manages the list of game mods and mod channels for a WPF view, and switches mods on
 * or off by renaming their files. Init runs once per load: it renames files from an old mod name,
 * reads the channel list from the cloud (or from a saved copy when offline) and reads each enabled
 * channel's mods.ini. It then adds mods found only on disk and publishes the result through Mods
 * and a sorted, optionally grouped CollectionViewSource. Refresh re-reads names and descriptions
 * for the current culture. ApplyChannels clears m_isInitialized and calls Init again.
 * ChangeModStateExecute resolves required, conflicting and dependent mods with the user before it
 * renames their files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using LostAlphaConfigurator.Cloud;
using LostAlphaConfigurator.Collections;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Extension;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models;
using LostAlphaConfigurator.Models.Update;
using LostAlphaConfigurator.Readers;
using LostAlphaConfigurator.Services;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.ViewModels
{
    /// <summary>
    /// View model behind the mods tab; list and channel properties are assigned through Set, so
    /// bound views receive change notifications.
    /// </summary>
    public class ModsViewModel : BaseViewModel
    {
        #region Fields

        private string m_addChannelKey;
        private string m_addChannelName;
        private ItemsChangeObservableCollection<ChannelInfo> m_channelInfos;

        private bool m_isBusy;
        /// <summary>
        /// Guards Init against a second run. It is cleared only by ApplyChannelsExecute, which then
        /// calls Init again, and until Init starts it also stops UseGrouping from rebuilding the
        /// view.
        /// </summary>
        private bool m_isInitialized;

        private bool m_isOpenAddChannels;
        private bool m_isOpenChannels;
        private bool m_isOpenPreview;
        private ObservableCollection<ModInfo> m_mods;

        private CollectionViewSource m_modsViewSource;
        private ModViewType m_modViewType;
        private string m_previewImagePath;
        private bool m_useGrouping;

        #endregion

        #region Commands

        public ICommand AddChannelCommand { get; }
        public ICommand ApplyChannelsCommand { get; }
        public ICommand ChangeModStateCommand { get; }
        public ICommand ClosePreviewCommand { get; }
        public ICommand OpenPreviewCommand { get; }

        #endregion

        #region Properties

        public string AddChannelKey
        {
            get { return m_addChannelKey; }
            set { Set(ref m_addChannelKey, value); }
        }

        public string AddChannelName
        {
            get { return m_addChannelName; }
            set { Set(ref m_addChannelName, value); }
        }

        public ItemsChangeObservableCollection<ChannelInfo> ChannelInfos
        {
            get { return m_channelInfos; }
            set { Set(ref m_channelInfos, value); }
        }

        /// <summary>
        /// Ids of the non-default channels the user turned on. Init reads it without a null check
        /// in both online channel loops, so it must be assigned before Init reaches the online
        /// branch; ApplyChannelsExecute rebuilds it from the checked channels.
        /// </summary>
        public List<int> EnabledChannels { get; set; }

        public bool IsBusy
        {
            get { return m_isBusy; }
            set { Set(ref m_isBusy, value); }
        }

        /// <summary>
        /// Closing the add-channel panel clears both input fields, so a later open starts empty.
        /// The reset runs only when Set reports a real change to false.
        /// </summary>
        public bool IsOpenAddChannels
        {
            get { return m_isOpenAddChannels; }
            set
            {
                if (Set(ref m_isOpenAddChannels, value) && !value)
                {
                    AddChannelName = string.Empty;
                    AddChannelKey = string.Empty;
                }
            }
        }

        /// <summary>
        /// Closing the channel list also closes the nested add-channel panel, which in turn clears
        /// its inputs.
        /// </summary>
        public bool IsOpenChannels
        {
            get { return m_isOpenChannels; }
            set
            {
                if (Set(ref m_isOpenChannels, value) && !value)
                {
                    IsOpenAddChannels = false;
                }
            }
        }

        public bool IsOpenPreview
        {
            get { return m_isOpenPreview; }
            set { Set(ref m_isOpenPreview, value); }
        }

        /// <summary>
        /// A new list needs a new view source, so the view is rebuilt only when Set reports that
        /// the reference actually changed.
        /// </summary>
        public ObservableCollection<ModInfo> Mods
        {
            get { return m_mods; }
            private set
            {
                if (!Set(ref m_mods, value))
                {
                    return;
                }

                UpdateModsViewSource();
            }
        }

        public CollectionViewSource ModsViewSource
        {
            get { return m_modsViewSource; }
            private set { Set(ref m_modsViewSource, value); }
        }

        public ModViewType ModViewType
        {
            get { return m_modViewType; }
            set { Set(ref m_modViewType, value); }
        }

        public string PreviewImagePath
        {
            get { return m_previewImagePath; }
            private set { Set(ref m_previewImagePath, value); }
        }

        /// <summary>
        /// Regrouping before Init has run is skipped because there is no Mods list yet. Afterwards,
        /// each change rebuilds the whole view source.
        /// </summary>
        public bool UseGrouping
        {
            get { return m_useGrouping; }
            set
            {
                if (!Set(ref m_useGrouping, value) || !m_isInitialized)
                {
                    return;
                }

                UpdateModsViewSource();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The backing field is set directly, so the view starts in the busy state with no change
        /// event. It stays busy until Init or Refresh clears IsBusy.
        /// </summary>
        public ModsViewModel()
        {
            m_isBusy = true;

            ChangeModStateCommand = new RelayCommand<ModInfo>(ChangeModStateExecute);
            OpenPreviewCommand = new RelayCommand<object>(OpenPreviewExecute);
            ClosePreviewCommand = new RelayCommand(ClosePreviewExecute);
            ApplyChannelsCommand = new RelayCommand(ApplyChannelsExecute);
            AddChannelCommand = new RelayCommand(AddChannelExecute, AddChannelCanExecute);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on a thread-pool thread after the first awaited call, because of
        /// ConfigureAwait(false), so collection updates go through UiHelper. Cloud channels come
        /// first, then user channels, then local-only mods. All mods gather in a ConcurrentBag,
        /// because sections are processed in parallel, and the bag becomes Mods at the end.
        /// </summary>
        public async void Init()
        {
            if (m_isInitialized)
            {
                return;
            }

            m_isInitialized = true;
            IsBusy = true;

            // Old mod rename
            var l_oldMods = Directory.GetFiles(PathHelper.ModsFolder, "mod_super_dark_nights.*");
            // The dependency entry in mod_extended_weather.ini is rewritten only when at least one
            // old-named file was renamed in this run.
            if (l_oldMods.Length > 0)
            {
                foreach (var l_oldMod in l_oldMods)
                {
                    File.Move(l_oldMod, l_oldMod.Replace("mod_super_dark_nights", "mod_dark_nights"));
                }

                var l_extendedWeatherFile = Path.Combine(PathHelper.ModsFolder, "mod_extended_weather.ini");
                if (File.Exists(l_extendedWeatherFile))
                {
                    var l_extendedWeatherReader = new IniReader(l_extendedWeatherFile);
                    await l_extendedWeatherReader.ReadAsync();
                    l_extendedWeatherReader.SetValue("Mod", "Required", "mod_dark_nights");
                    await l_extendedWeatherReader.SaveAsync();
                }
            }

            var l_channelInfos = new List<ChannelInfo>();
            var l_mods = new ConcurrentBag<ModInfo>();

            // Builds the key suffix for localized entries. For culture "ru" it gives ".ru", so
            // keys read "Name.ru". For "en", or when no default culture is set, ".en" is replaced
            // with nothing and plain "Name" is read.
            var l_lang = ("." + (CultureInfo.DefaultThreadCurrentCulture?.TwoLetterISOLanguageName.ToLower() ?? "en")).
                Replace(".en", string.Empty);

            // Online path: download the channel list and refresh each enabled channel's mods.ini.
            // Offline path (the else branch): only the channel names saved by a previous online
            // run are loaded.
            if (await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
            {
                // The channel list goes into a temporary file because IniReader reads from a path.
                // That file is deleted after the cleaned copy is saved to PathHelper.Channels.
                var tempFileName = Path.GetTempFileName();
                using (var l_httpClient = new HttpClient())
                {
                    var l_channelLink = await PCloud.GetFileLinkAsync("/Channels.ini").ConfigureAwait(false);
                    File.WriteAllText(
                        tempFileName,
                        await l_httpClient.
                            GetStringAsync($"http://{l_channelLink.Hosts[0]}{l_channelLink.Path}").
                            ConfigureAwait(false));
                }

                var l_cloudChannelReader = new IniReader(tempFileName);
                await l_cloudChannelReader.ReadAsync().ConfigureAwait(false);
                var l_sections = l_cloudChannelReader.GetSections();
                // Each section of the downloaded list is one channel with Name, Key and Id
                // entries, and an optional IsDefault. int.Parse and bool.Parse throw if those
                // values are malformed.
                for (var i = 0; i < l_sections.Length; i++)
                {
                    var l_section = l_sections[i];

                    var l_channelName = l_cloudChannelReader.GetValue(l_section, "Name");
                    var l_channelKey = l_cloudChannelReader.GetValue(l_section, "Key");

                    var l_isDefault = false;
                    if (l_cloudChannelReader.Contain(l_section, "IsDefault"))
                    {
                        l_isDefault = bool.Parse(l_cloudChannelReader.GetValue(l_section, "IsDefault"));
                    }

                    var l_channelId = int.Parse(l_cloudChannelReader.GetValue(l_section, "Id"));
                    // Default channels are always enabled, whatever EnabledChannels holds. Other
                    // channels are enabled only when the user picked their id earlier.
                    var l_channelInfo = new ChannelInfo
                    {
                        Key = l_channelKey,
                        Name = l_channelName,
                        Id = l_channelId,
                        IsDefault = l_isDefault,
                        IsEnabled = l_isDefault || EnabledChannels.Contains(l_channelId)
                    };

                    l_channelInfos.Add(l_channelInfo);
                    // The Key is dropped from the reader after it has been copied into
                    // ChannelInfo. The copy saved to PathHelper.Channels therefore has no keys,
                    // and the offline branch builds channels without a Key.
                    l_cloudChannelReader.Remove(l_section, "Key");

                    if (!l_channelInfo.IsEnabled)
                    {
                        continue;
                    }

                    // Each channel's mods.ini is cached under a name built from the channel name
                    // with spaces turned into underscores. For example, "Extra Pack" becomes
                    // mods_Extra_Pack.ini in PathHelper.ModsImages.
                    var l_modLocalFile = Path.Combine(PathHelper.ModsImages,
                        $"mods_{string.Join("_", l_channelName.Split(' '))}.ini");
                    // When online, a fresh download replaces the cache, and an unsuccessful link
                    // skips the channel. When offline, the cached file is used if it exists;
                    // otherwise the channel contributes no mods.
                    if (await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
                    {
                        using (var l_httpClient = new HttpClient())
                        {
                            var l_fileLink = await PCloud.GetFileLinkAsync("/mods.ini", l_channelKey).ConfigureAwait(false);
                            if (l_fileLink.IsSuccessful)
                            {
                                File.WriteAllText(l_modLocalFile,
                                    await l_httpClient.GetStringAsync($"http://{l_fileLink.Hosts[0]}{l_fileLink.Path}")
                                        .ConfigureAwait(false));
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else if (!File.Exists(l_modLocalFile))
                    {
                        continue;
                    }

                    var l_modIniReader = new IniReader(l_modLocalFile);
                    await l_modIniReader.ReadAsync().ConfigureAwait(false);

                    // Each mod section is handled by an async lambda fanned out through PLINQ, and
                    // Task.WaitAll blocks this thread until every section's task, including its
                    // image lookup, has finished.
                    Task.WaitAll(l_modIniReader.GetSections().AsParallel().Select(async p_section =>
                    {
                        // A mod counts as installed when any file in ModsFolder matches
                        // "{section}.*db?". This pattern also matches disabled files, whose
                        // extension carries a "~".
                        var l_hasLocalVersion = Directory.GetFiles(PathHelper.ModsFolder, $"{p_section}.*db?") is string[] l_files &&
                                                l_files.Length > 0;

                        // NaN marks "no local version". It makes Version fall back to the remote
                        // version. Because any comparison with NaN is false, a mod that is not
                        // installed never gets HasUpdate.
                        var l_localVersion = double.NaN;
                        if (l_hasLocalVersion)
                        {
                            var l_localIniFile = Path.Combine(PathHelper.ModsFolder, $"{p_section}.ini");
                            if (File.Exists(l_localIniFile))
                            {
                                var l_localIniReader = new IniReader(l_localIniFile);
                                l_localIniReader.Read();
                                l_localVersion = l_localIniReader.GetValue("Mod", "Version").GetDouble();
                            }
                        }

                        var l_hasImage = true;
                        if (l_modIniReader.Contain(p_section, "HasImage"))
                        {
                            // HasImage is optional and defaults to true. Any non-zero integer
                            // keeps the image; "0" suppresses the lookup.
                            l_hasImage = int.Parse(l_modIniReader.GetValue(p_section, "HasImage")) != 0;
                        }

                        var l_required = new string[0];
                        if (l_modIniReader.Contain(p_section, "Required"))
                        {
                            // Lists are split on comma-plus-space only. "a, b" yields two names,
                            // but "a,b" stays a single name.
                            l_required = l_modIniReader.GetValue(p_section, "Required")
                                .Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                        }

                        var l_conflict = new string[0];
                        if (l_modIniReader.Contain(p_section, "Conflict"))
                        {
                            l_conflict = l_modIniReader.GetValue(p_section, "Conflict")
                                .Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                        }

                        // Version shows the installed version when one was read, otherwise the
                        // remote one. HasUpdate compares remote with local. For example, local 1.2
                        // and remote 1.3 give HasUpdate true, while local NaN gives false.
                        // IsEnabled requires at least one matching file and no "~" in any of their
                        // extensions.
                        var l_mod = new ModInfo
                        {
                            Name = l_modIniReader.GetValue(p_section, $"Name{l_lang}"),
                            Description = l_modIniReader.GetValue(p_section, $"Description{l_lang}"),
                            ChannelName = l_channelName,
                            ChannelId = l_channelId,
                            Key = l_channelKey,
                            RequiredMods = l_required,
                            ConflictMods = l_conflict,
                            Version = double.IsNaN(l_localVersion)
                                ? l_modIniReader.GetValue(p_section, "Version").GetDouble()
                                : l_localVersion,
                            NewVersion = l_modIniReader.GetValue(p_section, "Version").GetDouble(),
                            NeedNewGame = int.Parse(l_modIniReader.GetValue(p_section, "NeedNewGame")) != 0,
                            Image = l_hasImage
                                ? await GetImgLinkAsync(p_section, l_channelKey)
                                : null,
                            FileName = p_section,
                            IsLocal = Directory.GetFiles(PathHelper.ModsFolder, $"{p_section}.*db?").Length > 0,
                            HasUpdate = l_modIniReader.GetValue(p_section, "Version").GetDouble() > l_localVersion,
                            IsEnabled = Directory.GetFiles(PathHelper.ModsFolder, $"{p_section}.*db?") is var files &&
                                        files.Length > 0 && files.All(p_f => !Path.GetExtension(p_f).Contains("~")),
                            IsNew = l_modIniReader.Contain(p_section, "IsNew") &&
                                    int.Parse(l_modIniReader.GetValue(p_section, "IsNew")) != 0
                        };
                        // Sections run concurrently, so mods are collected in the thread-safe bag
                        // and their order is not fixed.
                        l_mods.Add(l_mod);

                        if (!l_mod.HasUpdate)
                        {
                            return;
                        }

                        // Only cloud-channel mods with a newer remote version are queued in the
                        // main view model's update list. This is marshalled to the UI thread
                        // because that collection is bound to the view.
                        UiHelper.Execute(() =>
                        {
                            IoC.MainViewModel.Updates.Add(new ModUpdate(l_mod));
                            IoC.MainViewModel.RaiseUpdates();
                        });
                    }).ToArray());
                }
                // Saves the cloud channel list, without keys, for offline runs, then removes the
                // downloaded temporary file.
                await l_cloudChannelReader.SaveAsync(PathHelper.Channels).ConfigureAwait(false);
                File.Delete(tempFileName);

                // User-added channels are read from their own file. They never carry IsDefault, so
                // they are enabled only through EnabledChannels.
                if (File.Exists(PathHelper.UserChannels))
                {
                    var l_channelReader = new IniReader(PathHelper.UserChannels);
                    await l_channelReader.ReadAsync().ConfigureAwait(false);
                    var l_userSections = l_channelReader.GetSections();
                    for (var i = 0; i < l_userSections.Length; i++)
                    {
                        var l_section = l_userSections[i];

                        var l_channelName = l_channelReader.GetValue(l_section, "Name");
                        var l_channelKey = l_channelReader.GetValue(l_section, "Key");
                        var l_channelId = int.Parse(l_channelReader.GetValue(l_section, "Id"));

                        var l_channelInfo = new ChannelInfo
                        {
                            Key = l_channelKey,
                            Name = l_channelName,
                            Id = l_channelId,
                            IsEnabled = EnabledChannels.Contains(l_channelId)
                        };

                        l_channelInfos.Add(l_channelInfo);

                        if (!l_channelInfo.IsEnabled)
                        {
                            continue;
                        }

                        var l_modLocalFile = Path.Combine(PathHelper.ModsImages,
                            $"mods_{string.Join("_", l_channelName.Split(' '))}.ini");
                        if (await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
                        {
                            using (var l_httpClient = new HttpClient())
                            {
                                var l_fileLink = await PCloud.GetFileLinkAsync("/mods.ini", l_channelKey)
                                    .ConfigureAwait(false);
                                // Any non-zero Result from the link call skips this channel, so
                                // its cached mods.ini is neither refreshed nor read in this run.
                                if (l_fileLink.Result != 0)
                                {
                                    continue;
                                }

                                File.WriteAllText(l_modLocalFile,
                                    await l_httpClient.GetStringAsync(
                                            $"http://{l_fileLink.Hosts[0]}{l_fileLink.Path}")
                                        .ConfigureAwait(false));
                            }
                        }
                        else if (!File.Exists(l_modLocalFile))
                        {
                            continue;
                        }

                        var l_modIniReader = new IniReader(l_modLocalFile);
                        await l_modIniReader.ReadAsync().ConfigureAwait(false);

                        // Mods from user channels are built the same way as cloud ones, but no
                        // ModUpdate entries are queued for them.
                        Task.WaitAll(l_modIniReader.GetSections().AsParallel().Select(async p_section =>
                        {
                            var l_localVersion = double.NaN;
                            var l_localIniFile = Path.Combine(PathHelper.ModsFolder, $"{p_section}.ini");
                            // A local version is read only when both the mod's .ini and at least
                            // one data file matching the pattern exist. Otherwise NaN stays and
                            // HasUpdate is false.
                            if (File.Exists(l_localIniFile) &&
                                Directory.GetFiles(PathHelper.ModsFolder, $"{p_section}.*db?").Any())
                            {
                                var l_localIniReader = new IniReader(l_localIniFile);
                                l_localIniReader.Read();
                                l_localVersion = l_localIniReader.GetValue("Mod", "Version").GetDouble();
                            }

                            var l_hasImage = true;
                            if (l_modIniReader.Contain(p_section, "HasImage"))
                            {
                                l_hasImage = int.Parse(l_modIniReader.GetValue(p_section, "HasImage")) != 0;
                            }

                            var l_required = new string[0];
                            if (l_modIniReader.Contain(p_section, "Required"))
                            {
                                l_required = l_modIniReader.GetValue(p_section, "Required")
                                    .Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                            }

                            var l_conflict = new string[0];
                            if (l_modIniReader.Contain(p_section, "Conflict"))
                            {
                                l_conflict = l_modIniReader.GetValue(p_section, "Conflict")
                                    .Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                            }

                            var l_mod = new ModInfo
                            {
                                Name = l_modIniReader.GetValue(p_section, $"Name{l_lang}"),
                                Description = l_modIniReader.GetValue(p_section, $"Description{l_lang}"),
                                ChannelName = l_channelName,
                                ChannelId = l_channelId,
                                Key = l_channelKey,
                                RequiredMods = l_required,
                                ConflictMods = l_conflict,
                                Version = double.IsNaN(l_localVersion)
                                    ? l_modIniReader.GetValue(p_section, "Version").GetDouble()
                                    : l_localVersion,
                                NewVersion = l_modIniReader.GetValue(p_section, "Version").GetDouble(),
                                NeedNewGame = int.Parse(l_modIniReader.GetValue(p_section, "NeedNewGame")) != 0,
                                Image = l_hasImage
                                    ? await GetImgLinkAsync(p_section, l_channelKey)
                                    : null,
                                FileName = p_section,
                                IsLocal = Directory.GetFiles(PathHelper.ModsFolder, $"{p_section}.*db?").Any(),
                                HasUpdate = l_modIniReader.GetValue(p_section, "Version").GetDouble() > l_localVersion,
                                IsEnabled = Directory.GetFiles(PathHelper.ModsFolder, $"{p_section}.*db?") is var l_files &&
                                            l_files.Length > 0 && l_files.All(p_f => !Path.GetExtension(p_f).Contains("~"))
                            };
                            l_mods.Add(l_mod);
                        }).ToArray());
                    }
                }
            }
            else
            {
                // Offline, only names, ids and default flags come from the saved cloud list. No
                // mods.ini is read here, so mods come only from the local scan below, and user
                // channels are not added in this branch.
                if (File.Exists(PathHelper.Channels))
                {
                    var l_reader = new IniReader(PathHelper.Channels);
                    await l_reader.ReadAsync().ConfigureAwait(false);
                    l_channelInfos.AddRange(l_reader.GetSections().Select(p_section => new ChannelInfo
                    {
                        Name = l_reader.GetValue(p_section, "Name"),
                        Id = int.Parse(l_reader.GetValue(p_section, "Id")),
                        IsDefault = l_reader.Contain(p_section, "IsDefault") &&
                                    bool.Parse(l_reader.GetValue(p_section, "IsDefault"))
                    }));
                }
            }

            // Channels are published before the local scan because it looks up channel names
            // through ChannelInfos.
            UiHelper.Execute(() => ChannelInfos = new ItemsChangeObservableCollection<ChannelInfo>(l_channelInfos));

            if (Directory.Exists(PathHelper.ModsFolder))
            {
                // Local-only mods: one entry per base name among the matching data files, skipping
                // names already built from a channel. For example, x.db0 and x.~db1 collapse to
                // the single name "x".
                Task.WaitAll(Directory.GetFiles(PathHelper.ModsFolder, "*.*db?").
                    DistinctBy(Path.GetFileNameWithoutExtension).
                    Where(p_lm => l_mods.All(p_m => p_m.FileName != Path.GetFileNameWithoutExtension(p_lm))).
                    AsParallel().
                    Select(async p_localMod =>
                    {
                        // A data file without a matching "{name}.ini" beside it is ignored,
                        // because name, version and flags all come from that ini's "Mod" section.
                        var l_iniFile = Path.Combine(PathHelper.ModsFolder, $"{Path.GetFileNameWithoutExtension(p_localMod)}.ini");
                        if (File.Exists(l_iniFile))
                        {
                            var l_iniReader = new IniReader(l_iniFile);
                            l_iniReader.Read();

                            var l_hasImage = true;
                            if (l_iniReader.Contain("Mod", "HasImage"))
                            {
                                l_hasImage = int.Parse(l_iniReader.GetValue("Mod", "HasImage")) != 0;
                            }

                            // ChannelId is optional; 0 is used when it is missing, and the
                            // channel-name lookup below then matches only a channel whose id is 0.
                            var l_channelId = 0;
                            if (l_iniReader.Contain("Mod", "ChannelId"))
                            {
                                l_channelId = int.Parse(l_iniReader.GetValue("Mod", "ChannelId"));
                            }

                            var l_mod = new ModInfo
                            {
                                Name = l_iniReader.GetValue("Mod", $"Name{l_lang}"),
                                Description = l_iniReader.GetValue("Mod", $"Description{l_lang}"),
                                ChannelId = l_channelId,
                                ChannelName = ChannelInfos.FirstOrDefault(p_c => p_c?.Id == l_channelId)?.Name,
                                Version = l_iniReader.GetValue("Mod", "Version").GetDouble(),
                                NeedNewGame = int.Parse(l_iniReader.GetValue("Mod", "NeedNewGame")) != 0,
                                Image = l_hasImage
                                    ? await GetImgLinkAsync(Path.GetFileNameWithoutExtension(p_localMod))
                                    : null,
                                FileName = Path.GetFileNameWithoutExtension(p_localMod),
                                IsLocal = true,
                                HasUpdate = false,
                                FromCloud = false,
                                IsEnabled = Directory.GetFiles(PathHelper.ModsFolder, $"{Path.GetFileNameWithoutExtension(p_localMod)}.*db?")
                                    .All(p_f => !Path.GetExtension(p_f).Contains("~"))
                            };
                            l_mods.Add(l_mod);
                        }
                    }).ToArray());
            }

            // Mods is assigned on the UI thread and its setter builds ModsViewSource. IsBusy is
            // cleared only after that call completes.
            await UiHelper.ExecuteAsync(() => Mods = new ObservableCollection<ModInfo>(l_mods)).ConfigureAwait(false);

            IsBusy = false;
        }

        /// <summary>
        /// Reapplies localized names and descriptions after a culture change, without downloading
        /// anything. The cached channel files are read first, and each mod's local .ini is the
        /// fallback.
        /// </summary>
        public async void Refresh()
        {
            // Refresh needs both lists from a completed Init, so before that it returns without
            // changing IsBusy.
            if (Mods == null || ChannelInfos == null)
            {
	            return;
            }

            IsBusy = true;

            var l_lang = ("." + (CultureInfo.DefaultThreadCurrentCulture?.TwoLetterISOLanguageName.ToLower() ?? "en")).
                Replace(".en", string.Empty);

            // With channels, every enabled channel's cached mods.ini is checked for every mod. A
            // mod found in several files ends up with the text from the last one read.
            if (ChannelInfos.Any())
            {
                foreach (var l_channelInfo in ChannelInfos.Where(p_channelInfo => p_channelInfo.IsEnabled))
                {
                    // Uses the same cache file name as Init. The reader is created without an
                    // existence check, so a channel enabled after the last Init may have no file
                    // here.
                    var l_iniPath = Path.Combine(PathHelper.ModsImages,
                        $"mods_{string.Join("_", l_channelInfo.Name.Split(' '))}.ini");
                    var l_iniReader = new IniReader(l_iniPath);
                    await l_iniReader.ReadAsync().ConfigureAwait(false);
                    foreach (var l_modInfo in Mods)
                    {
                        // A mod whose section is not in this channel file takes its text from its
                        // own .ini in ModsFolder when that exists. Otherwise it is left as is.
                        if (l_iniReader.Contain(l_modInfo.FileName))
                        {
                            l_modInfo.Name = l_iniReader.GetValue(l_modInfo.FileName, $"Name{l_lang}");
                            l_modInfo.Description = l_iniReader.GetValue(l_modInfo.FileName, $"Description{l_lang}");
                        }
                        else
                        {
                            var l_iniFile = Path.Combine(PathHelper.ModsFolder,
                                $"{Path.GetFileNameWithoutExtension(l_modInfo.FileName)}.ini");
                            if (File.Exists(l_iniFile))
                            {
                                var l_localIniReader = new IniReader(l_iniFile);
                                await l_localIniReader.ReadAsync().ConfigureAwait(false);
                                l_modInfo.Name = l_localIniReader.GetValue("Mod", $"Name{l_lang}");
                                l_modInfo.Description =
                                    l_localIniReader.GetValue("Mod", $"Description{l_lang}");
                            }
                        }
                    }
                }
            }
            else
            {
                // Without any channels, only installed mods are updated, each from its own .ini.
                foreach (var l_modInfo in Mods.Where(p_mod => p_mod.IsLocal))
                {
                    var l_iniFile = Path.Combine(PathHelper.ModsFolder,
                        $"{Path.GetFileNameWithoutExtension(l_modInfo.FileName)}.ini");
                    if (File.Exists(l_iniFile))
                    {
                        var l_iniReader = new IniReader(l_iniFile);
                        await l_iniReader.ReadAsync().ConfigureAwait(false);
                        l_modInfo.Name = l_iniReader.GetValue("Mod", $"Name{l_lang}");
                        l_modInfo.Description = l_iniReader.GetValue("Mod", $"Description{l_lang}");
                    }
                }
            }

            IsBusy = false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Drives AddChannelCommand's enabled state. Both inputs must be non-blank, and no existing
        /// channel may share the name or key, compared without regard to case. For example, "Pack"
        /// is refused when "PACK" already exists.
        /// </summary>
        private bool AddChannelCanExecute()
        {
            return !string.IsNullOrWhiteSpace(AddChannelName) &&
                   !string.IsNullOrWhiteSpace(AddChannelKey) &&
                   !ChannelInfos.
                       Any(p_channelInfo =>
                           string.Equals(p_channelInfo.Name, AddChannelName, StringComparison.InvariantCultureIgnoreCase) ||
                           string.Equals(p_channelInfo.Key, AddChannelKey, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Checks the key by asking for the channel's mods.ini link. Only a zero Result adds the
        /// channel; 2000 and 2009 close the panel and show the localized messages for those codes,
        /// and any other value leaves everything unchanged.
        /// </summary>
        private async void AddChannelExecute()
        {
            var l_fileLink = await PCloud.GetFileLinkAsync("/mods.ini", AddChannelKey).ConfigureAwait(false);
            switch (l_fileLink.Result)
            {
                case 2000:
                    IsOpenAddChannels = false;
                    await UiHelper.ExecuteAsync(() => NotificationBox.Show(
                                                               LocalizationHelper.GetLocalizationString("ModsTab.InvalidAccessKey"),
                                                               "Lost Alpha Configurator",
                                                               MessageBoxButton.OK,
                                                               NotificationBox.MessageBoxImage.Error)).ConfigureAwait(false);
                    return;
                case 2009:
                    IsOpenAddChannels = false;
                    await UiHelper.ExecuteAsync(() => NotificationBox.Show(
                                                               LocalizationHelper.GetLocalizationString("ModsTab.ModChannelNotConfigured"),
                                                               "Lost Alpha Configurator",
                                                               MessageBoxButton.OK,
                                                               NotificationBox.MessageBoxImage.Error)).ConfigureAwait(false);
                    return;
                case 0:
                    // User channel ids start at 100, which keeps them apart from the channels the
                    // user-channel file stores. With existing ids 1 to 5 the new id is
                    // Math.Max(100, 6) = 100; with a highest id of 104 it is 105.
                    var l_id = 100;
                    if (ChannelInfos.Any())
                    {
                        l_id = Math.Max(100, ChannelInfos.Max(p_channelInfo => p_channelInfo.Id) + 1);
                    }

                    // The channel is added on the UI thread because ChannelInfos is bound. The
                    // later loop reads the collection after this await, so the new channel is
                    // included.
                    await UiHelper.ExecuteAsync(() => ChannelInfos.Add(new ChannelInfo
                    {
                        Id = l_id,
                        IsEnabled = true,
                        Key = AddChannelKey,
                        Name = AddChannelName
                    })).ConfigureAwait(false);

                    // The user-channel file is rebuilt from memory, one "Channel_{Id}" section per
                    // channel with id 100 or more, and saved without being read first.
                    var l_reader = new IniReader(PathHelper.UserChannels);
                    foreach (var l_channelInfo in ChannelInfos.Where(p_channelInfo => p_channelInfo.Id >= 100))
                    {
                        var l_section = $"Channel_{l_channelInfo.Id}";
                        l_reader.Add(l_section, "Id", $"{l_channelInfo.Id}");
                        l_reader.Add(l_section, "Name", l_channelInfo.Name);
                        l_reader.Add(l_section, "Key", l_channelInfo.Key);
                    }
                    await l_reader.SaveAsync().ConfigureAwait(false);
                    IsOpenAddChannels = false;
                    return;
            }
        }

        /// <summary>
        /// Closes the channel popup, drops channels marked for removal, and rewrites the
        /// user-channel file. It then recomputes EnabledChannels and reruns Init so that mods match
        /// the new selection.
        /// </summary>
        private async void ApplyChannelsExecute()
        {
            IsOpenChannels = false;
            // ToList takes a snapshot before filtering, so removing items from ChannelInfos inside
            // the loop does not change the sequence being enumerated.
            var l_channelInfos = ChannelInfos.ToList().Where(p_channelInfo => p_channelInfo.IsNeedRemove);

            foreach (var l_channelInfo in l_channelInfos)
            {
                ChannelInfos.Remove(l_channelInfo);
            }

            // Built the same way as in AddChannelExecute: only ids of 100 or more are written, so
            // removed user channels drop out of the file.
            var l_reader = new IniReader(PathHelper.UserChannels);
            foreach (var l_channelInfo in ChannelInfos.Where(p_channelInfo => p_channelInfo.Id >= 100))
            {
                var l_section = $"Channel_{l_channelInfo.Id}";
                l_reader.Add(l_section, "Id", $"{l_channelInfo.Id}");
                l_reader.Add(l_section, "Name", l_channelInfo.Name);
                l_reader.Add(l_section, "Key", l_channelInfo.Key);
            }
            await l_reader.SaveAsync().ConfigureAwait(false);

            // Default channels are left out because Init enables them on its own.
            EnabledChannels = ChannelInfos.Where(p_channelInfo => p_channelInfo.IsEnabled && !p_channelInfo.IsDefault).
                Select(p_channelInfo => p_channelInfo.Id).
                ToList();

            // Init returns at once while m_isInitialized is set, so the flag must be cleared for
            // the reload to run.
            m_isInitialized = false;
            Init();
        }

        /// <summary>
        /// Called when a mod's toggle is pressed. IsEnabled still holds the state before the click,
        /// and it is changed only by renaming files at the end. Each refusal calls RaiseIsEnabled
        /// so the bound control snaps back to the unchanged state.
        /// </summary>
        private void ChangeModStateExecute(ModInfo p_modInfo)
        {
            if (p_modInfo is null)
            {
                return;
            }

            // The new-game warning is shown for the clicked mod in both directions, enabling and
            // disabling.
            if (p_modInfo.NeedNewGame)
            {
                var l_message = new StringBuilder();
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.NewGameWarning"));
                l_message.AppendLine(p_modInfo.Name);
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.Continue"));
                if (NotificationBox.Show(
                    l_message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Info) == MessageBoxResult.No)
                {
                    p_modInfo.RaiseIsEnabled();
                    return;
                }
            }

            var l_disabledModsForEnable = new List<ModInfo>();
            var l_dependentMods = new List<ModInfo>();
            var l_modsForDisable = new List<ModInfo>();

            // Enabling path: required mods must be downloaded, disabled required mods are offered
            // for enabling, and conflicting enabled mods are offered for disabling.
            if (!p_modInfo.IsEnabled)
            {
                // Required names that match no mod in Mods are dropped by the null filter. Only
                // listed but undownloaded mods block the change.
                var l_notDownloadedMods = p_modInfo.RequiredMods?.
                    Select(p_cm => Mods.FirstOrDefault(p_m => p_m.FileName == p_cm)).
                    Where(p_m => p_m != null && !p_m.IsLocal).
                    Select(p_m => p_m.Name).
                    ToList() ?? new List<string>();

                if (l_notDownloadedMods.Any())
                {
                    var l_message = new StringBuilder();
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModDepends"));
                    l_notDownloadedMods.ForEach(p_cm => l_message.AppendLine(p_cm));
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModFirstDownload"));
                    NotificationBox.Show(
                        l_message.ToString(),
                        "Lost Alpha Configurator",
                        MessageBoxButton.OK,
                        NotificationBox.MessageBoxImage.Info);

                    p_modInfo.RaiseIsEnabled();
                    return;
                }

                // Required mods that are downloaded but switched off. If the user agrees, they are
                // renamed together with the clicked mod.
                l_disabledModsForEnable = p_modInfo.RequiredMods?.
                    Select(p_cm => Mods.FirstOrDefault(p_m => p_m.FileName == p_cm)).
                    Where(p_m => p_m !=null && !p_m.IsEnabled &&p_m.IsLocal).
                    ToList() ?? new List<ModInfo>();
                if (l_disabledModsForEnable.Any())
                {
                    var l_message = new StringBuilder();
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModDepends"));
                    l_disabledModsForEnable.ForEach(p_cm => l_message.AppendLine(p_cm.Name));
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModEnableInclude"));

                    if (NotificationBox.Show(
                            l_message.ToString(),
                            "Lost Alpha Configurator",
                            MessageBoxButton.YesNo,
                            NotificationBox.MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        p_modInfo.RaiseIsEnabled();
                        IsBusy = false;
                        return;
                    }
                }

                // Conflicts are gathered from the clicked mod and from every required mod about to
                // be enabled, so a conflict of a dependency also counts.
                var modsForCheck = l_disabledModsForEnable.Concat(new List<ModInfo> { p_modInfo });
                l_modsForDisable = modsForCheck.
                    SelectMany(p_m => p_m.ConflictMods ?? new string[0]).
                    Select(p_cm => Mods.FirstOrDefault(p_m => p_m.FileName == p_cm)).
                    Where(p_m => p_m != null && p_m.IsEnabled).
                    ToList();

                // A conflicting mod that is still downloading cannot be renamed yet, so the whole
                // change is refused.
                if (l_modsForDisable.Any(p_cm => p_cm.IsDownloading))
                {
                    NotificationBox.Show(
                        LocalizationHelper.GetLocalizationString("ModsTab.ModConflictDownloading"),
                        "Lost Alpha Configurator",
                        MessageBoxButton.OK,
                        NotificationBox.MessageBoxImage.Info);
                    p_modInfo.RaiseIsEnabled();
                    IsBusy = false;
                    return;
                }

                if (l_modsForDisable.Any())
                {
                    var l_message = new StringBuilder();
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModConflict"));
                    l_modsForDisable.ForEach(p_cm => l_message.AppendLine(p_cm.Name));
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModConflictEnabling"));
                    if (NotificationBox.Show(
                        l_message.ToString(),
                        "Lost Alpha Configurator",
                        MessageBoxButton.YesNo,
                        NotificationBox.MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        p_modInfo.RaiseIsEnabled();
                        IsBusy = false;
                        return;
                    }
                }
            }

            // IsEnabled is unchanged since the first check, so this block runs only when
            // disabling. It gathers enabled mods that list this mod as required, and those are
            // disabled along with it.
            if (p_modInfo.IsEnabled)
            {
                l_dependentMods = Mods.
                    Where(p_m => p_m.RequiredMods?.Any(p_r => p_r == p_modInfo.FileName) == true && p_m.IsEnabled).
                    ToList();

                if (l_dependentMods.Any())
                {
                    var l_message = new StringBuilder();
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModFollowing"));
                    l_dependentMods.ForEach(p_cm => l_message.AppendLine(p_cm.Name));
                    l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModFollowingDisabling"));
                    if (NotificationBox.Show(
                        l_message.ToString(),
                        "Lost Alpha Configurator",
                        MessageBoxButton.YesNo,
                        NotificationBox.MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        p_modInfo.RaiseIsEnabled();
                        IsBusy = false;
                        return;
                    }
                }
            }

            // A second new-game warning lists only the extra mods that will change, namely enabled
            // dependencies and disabled conflicts. Dependents being disabled are not included
            // here.
            if ((l_disabledModsForEnable.Concat(l_modsForDisable)).Any(p_m => p_m.NeedNewGame))
            {
                var l_message = new StringBuilder();
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.NewGameWarning"));
                l_disabledModsForEnable.Concat(l_modsForDisable).
                    Where(p_m => p_m.NeedNewGame).
                    ToList().
                    ForEach(p_cm => l_message.AppendLine(p_cm.Name));
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.Continue"));
                if (NotificationBox.Show(
                    l_message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Info) == MessageBoxResult.No)
                {
                    p_modInfo.RaiseIsEnabled();
                    IsBusy = false;
                    return;
                }
            }

            // The list now holds every mod to flip: required mods to enable, the clicked mod,
            // conflicts and dependents to disable. Each file is toggled, so enabled mods become
            // disabled and disabled ones enabled.
            l_disabledModsForEnable.Add(p_modInfo);
            l_disabledModsForEnable.AddRange(l_modsForDisable);
            l_disabledModsForEnable.AddRange(l_dependentMods);

            IsBusy = true;
            // Directory.GetFiles returns full paths, and Path.Combine keeps the second path when
            // it is rooted, so the source of the move is the file itself.
            foreach (var l_file in from l_modInfo in l_disabledModsForEnable
                let l_files = Directory.GetFiles(
                    PathHelper.ModsFolder,
                    $"{l_modInfo?.FileName}.*db?")
                from l_file in l_files
                select l_file)
            {
                var extension = Path.GetExtension(l_file);
                // Toggles the "~" marker after the dot. For example, ".db0" becomes ".~db0"
                // (disabled), and ".~db0" becomes ".db0" (enabled). The result is a bare name that
                // is combined with ModsFolder.
                var newFile = Path.GetFileNameWithoutExtension(l_file) + (extension.StartsWith(".~") ? extension.Remove(1, 1) : extension.Replace(".", ".~"));
                File.Move(Path.Combine(PathHelper.ModsFolder, l_file), Path.Combine(PathHelper.ModsFolder, newFile));
            }

            // State is read back from disk rather than assumed, so IsEnabled matches the files
            // even when a mod had no files to rename.
            foreach (var l_modInfo in l_disabledModsForEnable)
            {
                var l_files = Directory.GetFiles(
                    PathHelper.ModsFolder,
                    $"{l_modInfo?.FileName}.*db?");
                if (l_modInfo != null)
                {
                    l_modInfo.IsEnabled = l_files.All(p_f => !Path.GetExtension(p_f).Contains("~"));
                }
            }
            IsBusy = false;
        }

        private void ClosePreviewExecute()
        {
            IsOpenPreview = false;
        }

        /// <summary>
        /// Returns a local image path for a mod, or null. A .jpg in ModsFolder wins. A cached copy
        /// in ModsImages is reused only if written within the last 7 days; older copies are deleted
        /// and downloaded again when online.
        /// </summary>
        private async Task<string> GetImgLinkAsync(string p_section, string p_key = null)
        {
            if (File.Exists(Path.Combine(PathHelper.ModsFolder, $"{p_section}.jpg")))
            {
                return Path.Combine(PathHelper.ModsFolder, $"{p_section}.jpg");
            }

            if (File.Exists(Path.Combine(PathHelper.ModsImages, $"{p_section}.jpg")))
            {
                var l_lastWriteTime = File.GetLastWriteTime(Path.Combine(PathHelper.ModsImages, $"{p_section}.jpg"));
                if ((DateTime.Now - l_lastWriteTime).TotalDays < 7)
                {
                    return Path.Combine(PathHelper.ModsImages, $"{p_section}.jpg");
                }

                File.Delete(Path.Combine(PathHelper.ModsImages, $"{p_section}.jpg"));
            }

            if (!await ConnectionHelper.CheckInternetAsync())
            {
                return null;
            }

            // Uses the synchronous link call. A non-zero Result means no image, so null is
            // returned and the view shows none.
            var l_fileLink = PCloud.GetFileLink($"/{p_section}.jpg", p_key);
            if (l_fileLink.Result != 0)
            {
                return null;
            }

            // Downloads into the image cache, and the file's write time starts a new 7-day period.
            using (var l_webClient = new WebClient())
            {
                l_webClient.DownloadFile($"http://{l_fileLink.Hosts[0]}{l_fileLink.Path}", Path.Combine(PathHelper.ModsImages, $"{p_section}.jpg"));
            }
            return Path.Combine(PathHelper.ModsImages, $"{p_section}.jpg");
        }

		/// <summary>
		/// One command both opens and closes the preview. If the preview is already open, any
		/// parameter closes it. Otherwise it opens only for a ModInfo that has an image path.
		/// </summary>
		private void OpenPreviewExecute(object p_obj)
        {
            if (IsOpenPreview)
            {
                IsOpenPreview = false;
                return;
            }

            if (!(p_obj is ModInfo l_modInfo) || string.IsNullOrWhiteSpace(l_modInfo.Image))
            {
                return;
            }

            PreviewImagePath = l_modInfo.Image;
            IsOpenPreview = true;
        }

        /// <summary>
        /// Creates a new CollectionViewSource each time, so bindings are updated through
        /// ModsViewSource's change notification. Live sorting re-sorts items when the listed
        /// ModInfo properties change, for example after HasUpdate flips.
        /// </summary>
        private void UpdateModsViewSource()
        {
            ModsViewSource = new CollectionViewSource
            {
                Source = Mods,
                IsLiveGroupingRequested = true,
                IsLiveSortingRequested = true
            };

            ModsViewSource.LiveSortingProperties.Add(nameof(ModInfo.HasUpdate));
            ModsViewSource.LiveSortingProperties.Add(nameof(ModInfo.IsNew));
            ModsViewSource.LiveSortingProperties.Add(nameof(ModInfo.IsLocal));
            ModsViewSource.LiveSortingProperties.Add(nameof(ModInfo.Name));
            // The lists are cleared so that grouping is added only by the branch below, which
            // applies only when UseGrouping is on.
            ModsViewSource.LiveGroupingProperties.Clear();
            ModsViewSource.GroupDescriptions.Clear();

            // When grouping, ChannelName must be the first sort key so that each channel's mods
            // stay together inside one group.
            if (UseGrouping)
            {
                ModsViewSource.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription(
                        nameof(ModInfo.ChannelName),
                        ListSortDirection.Ascending));
                ModsViewSource.LiveGroupingProperties.Add(nameof(ModInfo.ChannelName));
                ModsViewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ModInfo.ChannelName)));
            }

            // Booleans are sorted descending so that true comes first: mods with updates, then new
            // mods, then installed mods, with ties ordered by name from A to Z.
            ModsViewSource.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(nameof(ModInfo.HasUpdate), ListSortDirection.Descending));
            ModsViewSource.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(nameof(ModInfo.IsNew), ListSortDirection.Descending));
            ModsViewSource.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(nameof(ModInfo.IsLocal), ListSortDirection.Descending));
            ModsViewSource.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(nameof(ModInfo.Name), ListSortDirection.Ascending));
        }

        #endregion
    }
}
