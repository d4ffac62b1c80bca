/*
 * Holds the bindable state of one mod and the commands that download, update, cancel and delete
 * its files in the mods folder. A download checks required and conflicting mods in
 * IoC.ModsViewModel.Mods, picks the lowest-ping host for each cloud file, and starts one WebClient
 * per file, writing "<name><ext>.tmp" into the mods folder. The progress handlers average per-file
 * percentages into DownloadingComplete. The completion handlers verify each file's hash; once
 * every expected file reaches 100 they write the mod's ini and put the files in place. An update
 * instead downloads only the files whose hash differs, into the Cache folder, and
 * UpdateCompleteAsync moves them over the installed ones. Whether a mod is disabled is stored on
 * disk as a "~" right after the dot of a data file's extension, and m_downloads, m_downloadsClient
 * and m_downloadFilesCount are shared by all of these steps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using LostAlphaConfigurator.Cloud;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Extension;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models.Cloud;
using LostAlphaConfigurator.Models.Update;
using LostAlphaConfigurator.Readers;
using LostAlphaConfigurator.Services;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models
{
    /// <summary>
    ///     Класс описывающий мод.
    /// </summary>
    public class ModInfo : BaseViewModel
    {
        #region Private

        /// <summary>
        ///     Массив модов с которыми конфликтует данный мод.
        /// </summary>
        private string[] m_conflictMods;

        /// <summary>
        ///     Краткое описание мода.
        /// </summary>
        private string m_description;

        /// <summary>
        ///     Файлов для скачивания.
        /// </summary>
        private int m_downloadFilesCount;

        /// <summary>
        ///     Процент скачанной информации.
        /// </summary>
        private double m_downloadingComplete;

        /// <summary>
        ///     Файлы скачиваемого мода по файлу за запись.
        /// </summary>
        private ConcurrentDictionary<string, int> m_downloads;

        /// <summary>
        ///     Процессы скачивания.
        /// </summary>
        private List<WebClient> m_downloadsClient;

        /// <summary>
        ///     Есть ли обновление у мода.
        /// </summary>
        private bool m_hasUpdate;

        /// <summary>
        ///     Скачивается ли мод.
        /// </summary>
        private bool m_isDownloading;

        /// <summary>
        ///     Включен ли мод.
        /// </summary>
        private bool m_isEnabled;

        /// <summary>
        ///     Мод есть локально.
        /// </summary>
        private bool m_isLocal;

        /// <summary>
        ///     Название мода.
        /// </summary>
        private string m_name;

        /// <summary>
        ///     Новая версия мода в облаке.
        /// </summary>
        private double m_newVersion;

        /// <summary>
        ///     Массив модов, необходимых для работы модов.
        /// </summary>
        private string[] m_requiredMods;

        /// <summary>
        ///     Версия мода.
        /// </summary>
        private double m_version;

        /// <summary>
        ///     Изображение мода.
        /// </summary>
        private string m_image;

        /// <summary>
        ///     Доступна ли кнопка отмены.
        /// </summary>
        private bool m_canCancel;

        #endregion Private

        #region Public

        /// <summary>
        /// Wires each command to its Execute/CanExecute pair; the CanExecute methods read
        /// IsDownloading and CanCancel, which the download and update steps change.
        /// </summary>
        public ModInfo()
        {
            // Defaults to true; DeleteModExecute removes the instance from the shared mods list
            // only when this is false, so a mod that exists only locally must set it to false
            // after construction.
            FromCloud = true;
            DeleteModCommand = new RelayCommand(DeleteModExecute, DeleteModCanExecute);
            DownloadModCommand = new RelayCommand(DownloadModExecute, DownloadModCanExecute);
            CancelDownloadModCommand = new RelayCommand(CancelDownloadModExecute, CancelDownloadModCanExecute);
            UpdateModCommand = new RelayCommand(UpdateModExecute, UpdateModCanExecute);
            CancelUpdateModCommand = new RelayCommand(CancelUpdateModExecute, CancelUpdateModCanExecute);
        }

        /// <summary>
        ///     Комманда отмены скачивания мода.
        /// </summary>
        public ICommand CancelDownloadModCommand { get; }

        /// <summary>
        ///     Комманда отмены обновления мода.
        /// </summary>
        public ICommand CancelUpdateModCommand { get; }

        /// <summary>
        ///     Название канала в облаке.
        /// </summary>
        public string ChannelName { get; set; }

        /// <summary>
        ///     Локальный ид канала.
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        ///     Массив модов с которыми конфликтует данный мод.
        /// </summary>
        public string[] ConflictMods
        {
            get { return m_conflictMods; }
            set { Set(ref m_conflictMods, value); }
        }

        /// <summary>
        ///     Комманда удаления мода.
        /// </summary>
        public ICommand DeleteModCommand { get; }

        /// <summary>
        ///     Краткое описание мода.
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { Set(ref m_description, value); }
        }

        /// <summary>
        ///     Процент скачанной информации.
        /// </summary>
        public double DownloadingComplete
        {
            get { return m_downloadingComplete; }
            set { Set(ref m_downloadingComplete, value); }
        }

        /// <summary>
        ///     Комманда скачивания мода.
        /// </summary>
        public ICommand DownloadModCommand { get; }

        /// <summary>
        ///     Название файла(ов).
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        ///     Мод получен из облака.
        /// </summary>
        public bool FromCloud { get; set; }

        /// <summary>
        ///     Есть ли обновление у мода.
        /// </summary>
        public bool HasUpdate
        {
            get { return m_hasUpdate; }
            set { Set(ref m_hasUpdate, value); }
        }

        public string Image
        {
            get { return m_image; }
            set { Set(ref m_image, value); }
        }

        /// <summary>
        ///     Flag указывающий, что мод скачивается.
        /// </summary>
        public bool IsDownloading
        {
            get { return m_isDownloading; }
            set
            {
                // Set returns true here only when the value changed. InvalidateRequerySuggested
                // then asks WPF to raise RequerySuggested, so bound commands re-check CanExecute
                // and the download, update and delete buttons follow IsDownloading.
                if (Set(ref m_isDownloading, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        ///     Включен ли мод.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set { Set(ref m_isEnabled, value); }
        }

        /// <summary>
        ///     Flag указывающий, что мод локально установлен.
        /// </summary>
        public bool IsLocal
        {
            get { return m_isLocal; }
            set { Set(ref m_isLocal, value); }
        }

        /// <summary>
        ///     Ключ доступа к облаку.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        ///     Название мода.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { Set(ref m_name, value); }
        }

        /// <summary>
        ///     Необходимо начать новую игру.
        /// </summary>
        public bool NeedNewGame { get; set; }

        /// <summary>
        ///     Новая версия мода в облаке.
        /// </summary>
        public double NewVersion
        {
            get { return m_newVersion; }
            set { Set(ref m_newVersion, value); }
        }

        /// <summary>
        ///     Массив модов, необходимых для работы мода.
        /// </summary>
        public string[] RequiredMods
        {
            get { return m_requiredMods; }
            set { Set(ref m_requiredMods, value); }
        }

        /// <summary>
        ///     Комманда обновления мода.
        /// </summary>
        public ICommand UpdateModCommand { get; set; }

        /// <summary>
        ///     Версия мода.
        /// </summary>
        public double Version
        {
            get { return m_version; }
            set { Set(ref m_version, value); }
        }

        /// <summary>
        ///     Доступна ли кнопка отмены.
        /// </summary>
        public bool CanCancel
        {
            get { return m_canCancel; }
            set { Set(ref m_canCancel, value); }
        }

        /// <summary>
        ///     Мод является новым в конфигураторе
        /// </summary>
        private bool m_isNew;

        public bool IsNew
        {
            get => m_isNew;
            set => Set(ref m_isNew, value);
        }

        /// <summary>
        ///     Уведомить об изменении IsEnabled.
        /// </summary>
        public void RaiseIsEnabled()
        {
            // Raises the change notice without touching m_isEnabled, so bindings re-read IsEnabled
            // even when the stored value is unchanged.
            RaisePropertyChanged(nameof(IsEnabled));
        }

        #endregion Public

        #region Private

        /// <summary>
        ///     Отмена скачивания.
        /// </summary>
        private void CancelDownloadModExecute()
        {
            // Отменить процессы скачивания.
            foreach (WebClient client in m_downloadsClient?.ToList() ?? new List<WebClient>())
            {
                // Works on a ToList snapshot, so the list can be cleared below while clients still
                // run. Each cancelled client then reaches WebClient_DownloadFileCompleted with
                // Cancelled set, which deletes its own partial .tmp file.
                client.CancelAsync();
            }

            // Удалить все уже скачанные файлы.
            var items = m_downloads?.Where(p_d => p_d.Value == 100) ?? new List<KeyValuePair<string, int>>();
            foreach (var item in items)
            {
                File.Delete(Path.Combine(PathHelper.ModsFolder, item.Key));
            }

            // Both collections are null until a download has started, hence the null-conditional
            // calls.
            m_downloadsClient?.Clear();
            m_downloads?.Clear();

            // A cancelled download leaves the mod neither installed nor enabled, so the entry
            // shows as not downloaded again.
            IsDownloading = false;
            IsLocal = false;
            IsEnabled = false;

            DownloadingComplete = 0;
            m_downloadFilesCount = 0;
        }

        /// <summary>
        ///     Можно ли выполнить отмену скачивания.
        /// </summary>
        /// <returns></returns>
        private bool CancelDownloadModCanExecute()
        {
            // CanCancel is set when a download starts and cleared once every file has finished, so
            // cancel stays available for the whole transfer.
            return CanCancel;
        }

        /// <summary>
        ///     Можно ли выполнить отмену обновления.
        /// </summary>
        /// <returns></returns>
        private bool CancelUpdateModCanExecute()
        {
            // Update cancel also needs IsDownloading, because UpdateModExecute sets CanCancel only
            // after it finds at least one file that must be downloaded.
            return IsDownloading && CanCancel;
        }

        /// <summary>
        ///     Отмена обновления.
        /// </summary>
        private void CancelUpdateModExecute()
        {
            // Отменить процессы скачивания.
            foreach (WebClient client in m_downloadsClient)
            {
                // Update downloads go to the Cache folder, so the installed copy in the mods
                // folder is untouched and IsLocal and IsEnabled stay as they were.
                client.CancelAsync();
            }

            m_downloadsClient.Clear();

            // Удалить все уже скачанные файлы.
            var items = m_downloads.Where(p_d => p_d.Value == 100);
            foreach (var item in items)
            {
                // Only fully downloaded cache files are deleted here; unfinished ones are deleted
                // by WebClient_UpdateFileCompleted when it sees Cancelled.
                File.Delete(Path.Combine(PathHelper.Cache, item.Key));
            }

            IsDownloading = false;
            DownloadingComplete = 0;
            m_downloadFilesCount = 0;
            // A new dictionary replaces the old one, so completion events arriving after the
            // cancel remove their keys from an empty dictionary.
            m_downloads = new ConcurrentDictionary<string, int>();
        }

        /// <summary>
        ///     Можно ли использовать комманду удаления
        /// </summary>
        /// <returns></returns>
        private bool DeleteModCanExecute()
        {
            // Deleting is blocked while files are being written, since the file list below is read
            // from the mods folder.
            return !IsDownloading;
        }

        /// <summary>
        ///     Удаление локально установленного мода.
        /// </summary>
        private void DeleteModExecute()
        {
            // Mods that need a new game warn before removal; any answer other than No goes on to
            // the normal confirmation.
            if (NeedNewGame)
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.NewGameWarning"));
                message.AppendLine(Name);
                message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.Continue"));

                // Показать результат пользователю.
                MessageBoxResult result = NotificationBox.Show(
                    message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Info);

                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Спросить у пользователя, действительно ли хочет удалить мод.
            MessageBoxResult confirmResult = NotificationBox.Show(
                string.Format(LocalizationHelper.GetLocalizationString("ModsTab.DeleteConfirm"), Name),
                "Lost Alpha Configurator",
                MessageBoxButton.YesNo,
                NotificationBox.MessageBoxImage.Question);

            // The dependency check and the file removal run only after this second confirmation.
            if (confirmResult == MessageBoxResult.No)
            {
                return;
            }

            // Проверить, есть ли модов, которые от него зависят.
            List<ModInfo> dependsMods = IoC.ModsViewModel.Mods?.Where(
                p_m =>
                {
                    // A dependent is an enabled mod that lists this mod's FileName in its
                    // RequiredMods; disabled mods are ignored.
                    if (p_m.IsEnabled)
                    {
                        // RequiredMods may be null, so Any yields a nullable bool and "is true"
                        // treats null as no dependency.
                        if (p_m.RequiredMods?.Any(p_rm => p_rm == FileName) is true)
                        {
                            return true;
                        }
                    }

                    return false;
                }).ToList();

            // Если есть такие моды, то предупредить пользователя.
            if (dependsMods != null && dependsMods.Any())
            {
                // Dependents are only listed for the user; they stay enabled if the user agrees to
                // delete anyway.
                StringBuilder l_message = new StringBuilder();
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModFollowing"));
                dependsMods.ForEach(p_dp => l_message.AppendLine(p_dp.Name));
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModFollowingDelete"));

                // Показать результат пользователю.
                MessageBoxResult l_result = NotificationBox.Show(
                    l_message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Question);

                if (l_result == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Удалить файлы мода, кроме картинки.
            IEnumerable<string> files = Directory
                .GetFiles(PathHelper.ModsFolder, FileName + ".*")
                .Where(p_f => !Path.GetExtension(p_f).Contains("jpg"));

            // The pattern FileName + ".*" matches names such as "foo.db1", "foo.~db1" and
            // "foo.ini"; any extension containing "jpg" is kept, so the picture remains.
            foreach (string file in files)
            {
                File.Delete(file);
            }

            // HasUpdate is cleared and Version takes the cloud's NewVersion, and IsLocal false
            // returns the entry to the not-downloaded state.
            HasUpdate = false;
            Version = NewVersion;
            IsLocal = false;

            // Удалить мод из списка модов.
            if (!FromCloud)
            {
                // Cloud mods stay in the list so they can be downloaded again; other mods have
                // nothing left to show once their files are gone.
                IoC.ModsViewModel.Mods?.Remove(this);
            }
        }

        /// <summary>
        ///     Можно ли выполнить скачивание
        /// </summary>
        /// <returns></returns>
        private bool DownloadModCanExecute()
        {
            // A second download cannot start while one is running, because m_downloads and
            // m_downloadsClient would be replaced under the running clients.
            return !IsDownloading;
        }

        /// <summary>
        ///     Скачивание из облака.
        /// </summary>
        private async void DownloadModExecute()
        {
            // Same new-game warning as for deletion; No aborts before any check or file change.
            if (NeedNewGame)
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.NewGameWarning"));
                message.AppendLine(Name);
                message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.Continue"));

                // Показать результат пользователю.
                MessageBoxResult messageResult = NotificationBox.Show(
                    message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Info);

                if (messageResult == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Проверить, скаченны ли моды от которых зависит данный мод.
            List<string> requiredMods = RequiredMods
                ?.Select(p_cm => IoC.ModsViewModel.Mods.FirstOrDefault(p_m => p_m.FileName == p_cm))
                .Where(p_m => p_m != null && !p_m.IsLocal)
                .Select(p_m => p_m.Name).ToList();

            // The null-conditional on RequiredMods skips the whole chain and yields null when the
            // mod has no requirements.
            if (requiredMods == null)
            {
                requiredMods = new List<string>();
            }

            // Required mods that appear in the list but are not installed block the download
            // outright, with only an OK button. Requirement names missing from the list are
            // dropped by the null filter above and never reported.
            if (requiredMods.Any())
            {
                StringBuilder l_message = new StringBuilder();
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModDepends"));
                requiredMods.ForEach(p_cm => l_message.AppendLine(p_cm));
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModFirstDownload"));

                // Показать результат пользователю.
                NotificationBox.Show(
                    l_message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.OK,
                    NotificationBox.MessageBoxImage.Warning);

                return;
            }

            // Проверить, включены ли моды от которых зависит данный мод.
            List<ModInfo> enableMods = RequiredMods
                ?.Select(p_cm => IoC.ModsViewModel.Mods.FirstOrDefault(p_m => p_m.FileName == p_cm))
                .Where(p_m => p_m != null && !p_m.IsEnabled && p_m.IsLocal).ToList();

            // enableMods holds required mods that are installed but disabled; the user may agree
            // to have them switched on by the rename loop below.
            if (enableMods == null)
            {
                enableMods = new List<ModInfo>();
            }

            if (enableMods.Any())
            {
                StringBuilder l_message = new StringBuilder();
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModDepends"));
                enableMods.ForEach(p_cm => l_message.AppendLine(p_cm.Name));
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModEnableInclude"));

                // Показать результат пользователю.
                MessageBoxResult l_result = NotificationBox.Show(
                    l_message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Question);

                if (l_result == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Проверить, есть ли конфликтующие моды.
            IEnumerable<ModInfo> infos = enableMods.Concat(new List<ModInfo> {this});
            // Conflicts are collected from this mod and from each mod about to be enabled. Only
            // conflicting mods that are installed and enabled are listed, since those are the ones
            // the rename loop will switch off.
            List<ModInfo> conflictMods = infos.SelectMany(p_m => p_m.ConflictMods ?? new string[0])
                .Select(p_cm => IoC.ModsViewModel.Mods.FirstOrDefault(p_m => p_m.FileName == p_cm))
                .Where(p_m => p_m != null && p_m.IsEnabled && p_m.IsLocal).ToList();

            if (conflictMods.Any())
            {
                StringBuilder l_message = new StringBuilder();
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModConflict"));
                conflictMods.ForEach(p_cm => l_message.AppendLine(p_cm.Name));
                l_message.AppendLine(LocalizationHelper.GetLocalizationString("ModsTab.ModEnableInclude"));

                // Показать результат пользователю.
                MessageBoxResult l_result = NotificationBox.Show(
                    l_message.ToString(),
                    "Lost Alpha Configurator",
                    MessageBoxButton.YesNo,
                    NotificationBox.MessageBoxImage.Question);

                if (l_result == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Переключить состояние необходимых и конфликтующих модов.
            foreach (ModInfo mod in enableMods.Concat(conflictMods))
            {
                // Each mod here is either a disabled requirement or an enabled conflict, so
                // renaming its data files flips it to the opposite state.
                if (mod != null)
                {
                    // Matches data files in both states, for example "foo.db1" and "foo.~db1"; the
                    // ini and the picture do not match.
                    string[] files = Directory.GetFiles(PathHelper.ModsFolder, mod.FileName + ".*db?");
                    foreach (string file in files)
                    {
                        string extension = Path.GetExtension(file);
                        // Flips the state marker. For example, ".~db1" starts with ".~", so
                        // Remove(1, 1) gives ".db1"; ".db1" goes through Replace(".", ".~") and
                        // becomes ".~db1".
                        string filename = Path.GetFileNameWithoutExtension(file) + (extension.StartsWith(".~")
                            ? extension.Remove(1, 1)
                            : extension.Replace(".", ".~"));

                        // GetFiles returns full paths, and Path.Combine returns its second
                        // argument when that argument is rooted, so the source is the found file
                        // itself.
                        File.Move(Path.Combine(PathHelper.ModsFolder, file), Path.Combine(PathHelper.ModsFolder, filename));
                    }

                    files = Directory.GetFiles(PathHelper.ModsFolder, mod.FileName + ".*db?");
                    // IsEnabled is re-read from disk: true only when none of the mod's data files
                    // has "~" in its extension.
                    mod.IsEnabled = files.All(p_f => !Path.GetExtension(p_f).Contains("~"));
                }
            }

            // Если мод не скачивался до этого, то активируем его.
            if (!IsLocal)
            {
                // A mod that is not yet installed is enabled at once. This matters because
                // IsEnabled decides below whether its files are saved with the ".~" marker.
                IsEnabled = true;
            }

            // Set before the network checks so the CanExecute methods disable a second download
            // while the awaits below run.
            IsDownloading = true;
            CanCancel = true;

            // Проверить наличие интернета.
            if (!await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
            {
                // Показать результат пользователю.
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("ModsTab.NoInternet"), "Lost Alpha Configurator", MessageBoxButton.OK,
                    NotificationBox.MessageBoxImage.Error));

                // The command ends here with nothing downloaded and IsDownloading back to false.
                IsDownloading = false;
                return;
            }

            // Lists the cloud folder reached with Key and keeps the entries whose names begin with
            // FileName and a dot, so "foo.db1" matches and "foobar.db1" does not.
            List<Content> cloudFiles = (await PCloud.GetFilesAsync(Key).ConfigureAwait(false)).Metadata.Contents.Where(p_c => p_c.Name.StartsWith(FileName + ".")).ToList();
            // Counts only extensions containing "db". The completion handler uses this count to
            // know that every file has been registered before it finishes.
            m_downloadFilesCount = cloudFiles.Count(p_m => Path.GetExtension(p_m.Name)?.Contains("db") ?? false);

            // With no data files in the cloud there is nothing to download, so the command stops
            // and clears the downloading state.
            if (m_downloadFilesCount == 0)
            {
                IsDownloading = false;
                return;
            }

            // Fresh collections for this run; the cancel and completion handlers all read and
            // write these same instances.
            m_downloadsClient = new List<WebClient>();
            m_downloads = new ConcurrentDictionary<string, int>();

            // Начать процесс скачивания новых модов.
            foreach (Content l_content in cloudFiles.Where(p_m => Path.GetExtension(p_m.Name)?.Contains("db") ?? false))
            {
                // The file link gives several hosts sharing one path; each is pinged over http,
                // and the host with the lowest ping is kept with an https link.
                FileLinkModel l_links = await PCloud.GetFileLinkAsync(l_content.Path, Key).ConfigureAwait(false);
                string l_downloadLink = string.Empty;
                long l_minPing = long.MaxValue;

                foreach (string l_host in l_links.Hosts)
                {
                    long l_ping = await PingHelper.GetPingAsync($"http://{l_host}{l_links.Path}").ConfigureAwait(false);
                    if (l_ping < l_minPing)
                    {
                        l_minPing = l_ping;
                        l_downloadLink = $"https://{l_host}{l_links.Path}";
                    }
                }

                string name = Path.GetFileNameWithoutExtension(l_content.Name);
                // Disabled mods get the ".~" marker at download time. For example, "foo.db1" with
                // IsEnabled false becomes name "foo", extension ".~db1" and file "foo.~db1.tmp".
                string extension = Path.GetExtension(l_content.Name)?.Replace(".", IsEnabled ? "." : ".~");
                string path = Path.Combine(PathHelper.ModsFolder, name + extension + ".tmp");

                // The key matches the UserState passed to DownloadFileAsync, which lets the
                // progress and completion handlers find their entry.
                m_downloads.TryAdd(name + extension + ".tmp", 0);

                WebClient client = new WebClient();
                client.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                client.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                // DownloadFileAsync returns at once, so files download in parallel while the loop
                // awaits pings for the next file. Early completions therefore see fewer entries
                // than m_downloadFilesCount and wait.
                client.DownloadFileAsync(new Uri(l_downloadLink), path, name + extension + ".tmp");

                m_downloadsClient.Add(client);
            }
        }

        /// <summary>
        ///     Можно ли использовать комманду обновления.
        /// </summary>
        /// <returns></returns>
        private bool UpdateModCanExecute()
        {
            // Same guard as download: no update while any transfer for this mod runs.
            return !IsDownloading;
        }

        /// <summary>
        ///     Обновление локального варианта мода.
        /// </summary>
        private async void UpdateModExecute()
        {
            // Unlike DownloadModExecute, no new-game, dependency or conflict checks are made
            // before updating.
            IsDownloading = true;

            // Проверить наличие интернета.
            if (!await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
            {
                // Показать результат пользователю.
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("ModsTab.NoInternet"), "Lost Alpha Configurator", MessageBoxButton.OK,
                    NotificationBox.MessageBoxImage.Error));

                IsDownloading = false;
                return;
            }

            // Same cloud listing and data-file count as the download path; the count is reduced
            // below for each file that is already current.
            List<Content> files = (await PCloud.GetFilesAsync(Key).ConfigureAwait(false)).Metadata.Contents.Where(p_c => p_c.Name.StartsWith(FileName + ".")).ToList();
            m_downloadFilesCount = files.Count(p_m => Path.GetExtension(p_m.Name)?.Contains("db") ?? false);

            if (m_downloadFilesCount == 0)
            {
                IsDownloading = false;
                return;
            }

            m_downloadsClient = new List<WebClient>();
            m_downloads = new ConcurrentDictionary<string, int>();

            // Начать процесс скачивания новых модов.
            foreach (Content l_content in files.Where(p_m => Path.GetExtension(p_m.Name)?.Contains("db") ?? false))
            {
                string name = Path.GetFileNameWithoutExtension(l_content.Name);
                // The local name follows the current state, so for a disabled mod "foo.db1" is
                // looked up as "foo.~db1".
                string extension = Path.GetExtension(l_content.Name)?.Replace(".", IsEnabled ? "." : ".~");
                string l_filename = name + extension;

                // Проверить, актуальность локального файла.
                if (File.Exists(Path.Combine(PathHelper.ModsFolder, l_filename)))
                {
                    // The remote hash is requested by the cloud name, which never carries the "~"
                    // marker.
                    FileHashModel l_remoteHash = await PCloud.GetFileHashAsync("/" + l_content.Name, Key).ConfigureAwait(false);
                    string l_localHash = await HashHelper.GetFileHashAsync(Path.Combine(PathHelper.ModsFolder, l_filename)).ConfigureAwait(false);

                    // An identical file is skipped and the expected count drops by one, so the
                    // completion check compares against the files actually downloaded.
                    if (l_remoteHash.Md5 == l_localHash)
                    {
                        m_downloadFilesCount--;
                        continue;
                    }
                }

                FileLinkModel l_links = await PCloud.GetFileLinkAsync(l_content.Path, Key).ConfigureAwait(false);
                string l_downloadLink = string.Empty;
                long l_minPing = long.MaxValue;

                foreach (string l_host in l_links.Hosts)
                {
                    long l_ping = await PingHelper.GetPingAsync($"http://{l_host}{l_links.Path}").ConfigureAwait(false);
                    if (l_ping < l_minPing)
                    {
                        l_minPing = l_ping;
                        l_downloadLink = $"https://{l_host}{l_links.Path}";
                    }
                }

                // Cancel becomes available only once at least one file has to be downloaded.
                CanCancel = true;
                m_downloads.TryAdd(l_filename, 0);
                WebClient client = new WebClient();
                client.DownloadFileCompleted += WebClient_UpdateFileCompleted;
                client.DownloadProgressChanged += WebClient_UpdateProgressChanged;
                // The new file goes to the Cache folder under its final name without ".tmp", and
                // that name is also the UserState key.
                client.DownloadFileAsync(new Uri(l_downloadLink), Path.Combine(PathHelper.Cache, l_filename), l_filename);

                m_downloadsClient.Add(client);
            }

            // && binds tighter than ||, so the update finishes at once when no file was
            // downloaded, or when every registered entry is at 100 (also true for an empty
            // m_downloads). For example, three cloud files that all match their local hashes give
            // count 0 and no clients, so UpdateCompleteAsync runs immediately.
            if (m_downloadFilesCount == 0 && m_downloadsClient.Count == 0 ||
                m_downloads.All(c => c.Value == 100))
            {
                await UpdateCompleteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Завершение скачивания кадого файла.
        /// </summary>
        /// <param name="p_sender">Источник.</param>
        /// <param name="p_e">Аргументы.</param>
        private async void WebClient_DownloadFileCompleted(object p_sender, AsyncCompletedEventArgs p_e)
        {
            ((WebClient)p_sender).Dispose();

            // Cancelled, failed, or already stopped (by a cancel or by a hash mismatch in another
            // file): the entry is dropped and the partial file is deleted.
            if (p_e.Cancelled || p_e.Error != null || !IsDownloading)
            {
                m_downloads.TryRemove(p_e.UserState.ToString(), out _);
                File.Delete(Path.Combine(PathHelper.ModsFolder, p_e.UserState.ToString()));
                return;
            }

            // Marked complete before the hash check, so a mismatch cancel treats this file as
            // finished and deletes it.
            m_downloads[p_e.UserState.ToString()] = 100;

            // Проверить хэш.
            string l_remoteHash = (await PCloud.GetFileHashAsync("/" + Path.GetFileNameWithoutExtension(p_e.UserState.ToString()).Replace("~", ""), Key)
                .ConfigureAwait(false)).Md5;
            string l_localHash = await HashHelper.GetFileHashAsync(Path.Combine(PathHelper.ModsFolder, p_e.UserState.ToString()))
                .ConfigureAwait(false);

            // The remote name comes from the UserState: "foo.~db1.tmp" loses ".tmp" through
            // GetFileNameWithoutExtension, then its "~", and is queried as "/foo.db1".
            if (l_remoteHash != l_localHash)

            {
                // Показать результат пользователю.
                await UiHelper.ExecuteAsync(() =>
                {
                    // Runs on the UI thread. IsDownloading false makes the remaining completion
                    // handlers drop their files, and the cancel command deletes the finished ones
                    // and resets the mod to not installed.
                    NotificationBox.Show(LocalizationHelper.GetLocalizationString("HashMismatch"), "Lost Alpha Configurator", MessageBoxButton.OK,
                        NotificationBox.MessageBoxImage.Error);

                    IoC.LogFactory.Log("Hash mismatch...", LogLevel.Error);
                    IsDownloading = false;
                    CancelDownloadModCommand.Execute(null);
                }).ConfigureAwait(false);
                return;
            }

            // Finishes only when every expected file has been registered and is at 100. With three
            // files, the first two completions return here.
            if (m_downloads.Count < m_downloadFilesCount || m_downloads.Any(p_d => p_d.Value != 100))
                return;

            // From here the files are complete, so cancel is turned off and the clients list is
            // cleared.
            CanCancel = false;
            m_downloadsClient.Clear();

            // The channel's ini lives in the images folder, named "mods_" plus the channel name
            // with spaces turned into underscores; for example "Main Channel" gives
            // "mods_Main_Channel.ini".
            string l_channelModsFile = Path.Combine(PathHelper.ModsImages, "mods_" + string.Join("_", ChannelName.Split(' ')) + ".ini");
            IniReader l_iniReader = new IniReader(l_channelModsFile);
            await l_iniReader.ReadAsync().ConfigureAwait(false);
            string l_ini = Path.Combine(PathHelper.ModsFolder, FileName + ".ini");
            IniReader l_iniWriter = new IniReader(l_ini);
            // The mod's own ini gets a "Mod" section holding every key of the channel ini's
            // section named FileName, plus ChannelId.
            l_iniWriter.Add("Mod");
            foreach (string l_key in l_iniReader.GetKeys(FileName))
            {
                l_iniWriter.Add("Mod", l_key, l_iniReader.GetValue(FileName, l_key));
            }
            l_iniWriter.Add("Mod", "ChannelId", ChannelId.ToString());
            await l_iniWriter.SaveAsync(l_ini).ConfigureAwait(false);
            IsDownloading = false;
            IsLocal = true;
            HasUpdate = false;

            // Переименовать скаченные файлы, отбросив расширение .tmp
            foreach (var item in m_downloads)
            {
                // Drops the ".tmp" suffix, so "foo.~db1.tmp" becomes "foo.~db1" and the game's
                // files appear only after all of them verified.
                File.Move(Path.Combine(PathHelper.ModsFolder, item.Key), Path.Combine(PathHelper.ModsFolder, System.IO.Path.GetFileNameWithoutExtension(item.Key)));
            }

            DownloadingComplete = 0;
            m_downloadFilesCount = 0;
            // Reset so the next download or update starts with no leftover entries.
            m_downloads = new ConcurrentDictionary<string, int>();
        }

        /// <summary>
        ///     Изменить состояние скачивания каждого файла.
        /// </summary>
        /// <param name="p_sender">Источник.</param>
        /// <param name="p_e">Аргументы.</param>
        private void WebClient_DownloadProgressChanged(object p_sender, DownloadProgressChangedEventArgs p_e)
        {
            // Each file reports its own percentage; the overall figure is the plain mean of
            // registered entries. For example, files at 100 and 50 give 75. Files not yet
            // registered are not counted.
            m_downloads[p_e.UserState.ToString()] = p_e.ProgressPercentage;
            DownloadingComplete = m_downloads.ToList().Average(p_d => p_d.Value);
        }

        /// <summary>
        ///     Завершение скачивания кадого файла.
        /// </summary>
        /// <param name="p_sender">Источник.</param>
        /// <param name="p_e">Аргументы.</param>
        private async void WebClient_UpdateFileCompleted(object p_sender, AsyncCompletedEventArgs p_e)
        {
            ((WebClient)p_sender).Dispose();

            // Same rule as the download handler, but partial update files live in the Cache
            // folder.
            if (p_e.Cancelled || p_e.Error != null || !IsDownloading)
            {
                m_downloads.TryRemove(p_e.UserState.ToString(), out _);
                File.Delete(Path.Combine(PathHelper.Cache, p_e.UserState.ToString()));
                return;
            }

            // Marked complete first so a mismatch cancel deletes this cache file along with the
            // other finished ones.
            m_downloads[p_e.UserState.ToString()] = 100;

            // Проверить хэш.
            string l_remoteHash = (await PCloud.GetFileHashAsync("/" + p_e.UserState.ToString().Replace("~", ""), Key)
                .ConfigureAwait(false)).Md5;
            string l_localHash = await HashHelper.GetFileHashAsync(Path.Combine(PathHelper.Cache, p_e.UserState.ToString()))
                .ConfigureAwait(false);

            // Here the UserState is the final name, so "foo.~db1" loses its "~" and is checked as
            // "/foo.db1".
            if (l_remoteHash != l_localHash)
            {
                // Показать результат пользователю.
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("HashMismatch"), "Lost Alpha Configurator", MessageBoxButton.OK,
                    NotificationBox.MessageBoxImage.Error));

                IoC.LogFactory.Log("Hash mismatch...", LogLevel.Error);
                IsDownloading = false;
                // Cancelling an update deletes only the cache copies; the installed version stays
                // in place.
                CancelUpdateModCommand.Execute(null);
                return;
            }

            // Waits for the last file, as in the download handler; only the completion that finds
            // every entry at 100 goes on.
            if (m_downloads.Count < m_downloadFilesCount || m_downloads.Any(p_d => p_d.Value != 100))
                return;

            // Cleared before the files are moved, so cancel cannot delete cache files that
            // UpdateCompleteAsync is moving.
            CanCancel = false;

            await UpdateCompleteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Shared finish for updates, reached from UpdateModExecute when nothing had to be
        /// downloaded and from the last successful WebClient_UpdateFileCompleted. It rewrites the
        /// mod's ini as the download path does, takes NewVersion as the current Version, and
        /// replaces the installed files with the cached ones.
        /// </summary>
        private async Task UpdateCompleteAsync()
        {
            m_downloadsClient.Clear();

            // Same channel ini naming as the download path, for example "mods_Main_Channel.ini".
            string l_channelModsFile = Path.Combine(PathHelper.ModsImages, "mods_" + string.Join("_", ChannelName.Split(' ')) + ".ini");
            IniReader l_iniReader = new IniReader(l_channelModsFile);
            await l_iniReader.ReadAsync().ConfigureAwait(false);
            string l_ini = Path.Combine(PathHelper.ModsFolder, FileName + ".ini");
            IniReader l_iniWriter = new IniReader(l_ini);
            l_iniWriter.Add("Mod");
            foreach (string l_key in l_iniReader.GetKeys(FileName))
            {
                l_iniWriter.Add("Mod", l_key, l_iniReader.GetValue(FileName, l_key));
            }
            l_iniWriter.Add("Mod", "ChannelId", ChannelId.ToString());
            await l_iniWriter.SaveAsync(l_ini).ConfigureAwait(false);
            IsDownloading = false;
            IsLocal = true;
            HasUpdate = false;
            Version = NewVersion;

            // Удалить модуль из обновлений.
            ModUpdate l_update = IoC.MainViewModel.Updates.OfType<ModUpdate>().FirstOrDefault(m => m.ModInfo.Name == Name);
            // The pending update entry is matched by mod Name; removing it runs on the UI thread
            // because Updates is shown in the interface.
            if (l_update != null)
            {
                UiHelper.Execute(() =>
                {
                    IoC.MainViewModel.Updates.Remove(l_update);
                    IoC.MainViewModel.RaiseUpdates();
                });
            }
            

            // Замена старого файла новым.
            foreach (KeyValuePair<string, int> item in m_downloads)
            {
                // File.Move throws when the destination exists, so the old installed file is
                // deleted first and the cached file then takes its exact name, marker included.
                File.Delete(Path.Combine(PathHelper.ModsFolder, item.Key));
                File.Move(Path.Combine(PathHelper.Cache, item.Key), Path.Combine(PathHelper.ModsFolder, item.Key));
            }

            // Reset to the idle state so the next download or update starts clean.
            DownloadingComplete = 0;
            m_downloadFilesCount = 0;
            m_downloads = new ConcurrentDictionary<string, int>();
        }

        /// <summary>
        ///     Изменить состояние скачивания каждого файла.
        /// </summary>
        /// <param name="p_sender">Источник.</param>
        /// <param name="p_e">Аргументы.</param>
        private void WebClient_UpdateProgressChanged(object p_sender, DownloadProgressChangedEventArgs p_e)
        {
            // Same averaging as the download progress handler; keys here are the cache file names
            // without ".tmp".
            m_downloads[p_e.UserState.ToString()] = p_e.ProgressPercentage;
            DownloadingComplete = m_downloads.ToList().Average(p_d => p_d.Value);
        }

        #endregion Private
    }
}
