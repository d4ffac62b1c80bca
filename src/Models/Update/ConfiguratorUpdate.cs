/*
 * Downloads a new configurator build into the cache and swaps it in for the running executable.
 * DownloadExecute checks connectivity, gets the file's hosts and path from PCloud, pings each host
 * and downloads over HTTPS from the fastest one. The completion handler then checks the file's MD5
 * against the cloud's and sets IsDownloaded. UpdateExecute relies on that file: it moves the
 * running exe aside, moves the download into its place, releases App.Mutex, starts the new exe and
 * closes this one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using LostAlphaConfigurator.Cloud;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using static LostAlphaConfigurator.Services.IoC;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models.Update
{
    public class ConfiguratorUpdate : BaseUpdate
    {
        /// <summary>
        /// Serves both as the cloud path, with a leading slash, and as the cache file name, so
        /// download, hash check and swap all refer to the same file.
        /// </summary>
        private const string UpdateFileName = "Configurator.release";

        public override ICommand DownloadCommand
        {
            get
            {
                return new RelayCommand(DownloadExecute);
            }
        }

        public override ICommand UpdateCommand
        {
            get
            {
                return new RelayCommand(UpdateExecute);
            }
        }

        public ConfiguratorUpdate(Version p_newVersion) : base(p_newVersion)
        {
        }

        public async void DownloadExecute()
        {
            IsDownloading = true;

            // ConfigureAwait(false) lets the rest of the method, including the property updates,
            // continue on a thread-pool thread.
            if (!await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
            {
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("ModsTab.NoInternet"), "Lost Alpha Configurator", MessageBoxButton.OK, NotificationBox.MessageBoxImage.Error));
                IsDownloading = false;
                return;
            }

            var l_links = await PCloud.GetFileLinkAsync($"/{UpdateFileName}").ConfigureAwait(false);

            var l_downloadLink = string.Empty;
            var l_minPing = long.MaxValue;

            // Keeps the host with the smallest ping: with hosts at 40 ms and then 25 ms, the first
            // sets the link and the second replaces it because 25 < 40. Pings use http, while the
            // chosen link uses https.
            foreach (var l_host in l_links.Hosts)
            {
                var l_ping = await PingHelper.GetPingAsync($"http://{l_host}{l_links.Path}").ConfigureAwait(false);
                if (l_ping < l_minPing)
                {
                    l_minPing = l_ping;
                    l_downloadLink = $"https://{l_host}{l_links.Path}";
                }
            }

            var l_path = Path.Combine(PathHelper.Cache, UpdateFileName);
            // The method returns as soon as the download starts, and IsDownloading stays true
            // until the completed handler clears it.
            var l_client = new WebClient();

            l_client.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            l_client.DownloadProgressChanged += WebClient_DownloadProgressChanged;

            l_client.DownloadFileAsync(new Uri(l_downloadLink), l_path);
        }

        private void WebClient_DownloadProgressChanged(object p_sender, DownloadProgressChangedEventArgs p_e)
        {
            DownloadedPercent = p_e.ProgressPercentage;
        }

        private async void WebClient_DownloadFileCompleted(object p_sender, AsyncCompletedEventArgs p_e)
        {
            if (p_e.Cancelled || p_e.Error != null)
            {
                // A cancelled or failed download can leave a partial file, which is removed before
                // the flags are reset.
                File.Delete(Path.Combine(PathHelper.Cache, UpdateFileName));
                DownloadedPercent = 0;
                IsDownloading = false;
                return;
            }

            var l_fileHash = await PCloud.GetFileHashAsync($"/{UpdateFileName}", PCloud.DefaultKey).ConfigureAwait(false);
            var l_cloudHash = l_fileHash.Md5.ToLowerInvariant();
            var l_localHash = await HashHelper.GetFileHashAsync(Path.Combine(PathHelper.Cache, UpdateFileName)).ConfigureAwait(false);

            // Both sides are lowercase hex, so a plain string compare works; on a mismatch the
            // file stays in the cache but IsDownloaded is false.
            if (l_cloudHash != l_localHash)
            {
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("HashMismatch"), "Lost Alpha Configurator", MessageBoxButton.OK, NotificationBox.MessageBoxImage.Error));
                LogFactory.Log("Hash mismatch...", LogLevel.Error);
                IsDownloaded = false;
            }
            else
            {
                IsDownloaded = true;
            }

            DownloadedPercent = 0;
            IsDownloading = false;
        }

        public void UpdateExecute()
        {
            var l_path = Path.Combine(PathHelper.Cache, UpdateFileName);
            var l_process = Process.GetCurrentProcess();
            var l_exePath = l_process.MainModule?.FileName;
            var l_bak = l_exePath + ".bak";

            LogFactory.Log($"Renaming running process to '{l_bak}'.");

            // File.Move throws when the target exists, so a .bak from an earlier update is removed
            // first.
            if (File.Exists(l_bak))
            {
                File.Delete(l_bak);
            }

            // Windows allows a running executable to be renamed but not overwritten, so moving it
            // to .bak frees its path for the downloaded build.
            File.Move(l_exePath, l_bak);

            //We need to remove current
            if (l_exePath != null)
            {
                File.Delete(l_exePath);
                File.Move(l_path, l_exePath);
                // Released before the new process starts, so this instance no longer holds the
                // mutex when the new one runs.
                App.Mutex.ReleaseMutex();
                LogFactory.Log("Spawning new process.");

                var l_newProcess = Process.Start(l_exePath, LaunchConfigViewModel.DeveloperArg ? "-developer" : string.Empty);
                LogFactory.Log($"New process ID is {l_newProcess?.Id}");

                LogFactory.Log($"Closing old running process {l_process.Id}.");
                // CloseMainWindow asks this instance's window to close; Close only frees the
                // Process object and does not end the process.
                l_process.CloseMainWindow();
                l_process.Close();
            }
        }
    }
}
