/*
 * Downloads a versioned patch installer into the cache, verifies it and runs it. DownloadExecute
 * checks connectivity, gets hosts and path from PCloud, pings each host and downloads over HTTPS
 * from the fastest through m_downloadClient, which CancelDownloadCommand can cancel. On
 * completion, the file's MD5 is checked against the cloud's, and on a match a checksum file is
 * written beside it. UpdateExecute runs the installer and, if it exits with code 0, deletes it and
 * restarts the configurator.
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
    public class GameUpdate : BaseUpdate
    {
        /// <summary>
        /// Kept so that cancel can reach the current download; it is replaced on each new download
        /// after the old one is cancelled.
        /// </summary>
        private WebClient m_downloadClient;

        public ICommand CancelDownloadCommand
        {
            get
            {
                return new RelayCommand(CancelDownloadExecute);
            }
        }

        private void CancelDownloadExecute()
        {
            // CancelAsync makes WebClient raise DownloadFileCompleted with Cancelled set, so the
            // completed handler deletes the partial file; the flags are also reset here straight
            // away.
            m_downloadClient?.CancelAsync();
            DownloadedPercent = 0;
            IsDownloading = false;
            IsDownloaded = false;
        }

        public override ICommand DownloadCommand
        {
            get
            {
                return new RelayCommand(DownloadExecute, DownloadCanExecute);
            }
        }

        /// <summary>
        /// Keeps the download command disabled from when DownloadExecute sets IsDownloading until
        /// the completed handler clears it.
        /// </summary>
        private bool DownloadCanExecute()
        {
            return !IsDownloading;
        }

        private async void DownloadExecute()
        {
            IsDownloading = true;

            if (!await ConnectionHelper.CheckInternetAsync().ConfigureAwait(false))
            {
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("ModsTab.NoInternet"), "Lost Alpha Configurator", MessageBoxButton.OK, NotificationBox.MessageBoxImage.Error));
                IsDownloading = false;
                return;
            }

            // The name comes from NewVersion's ToString, so version 1.4.0 gives a name ending in
            // _v1.4.0.exe. The same expression is rebuilt in the completed handler and in
            // UpdateExecute, so all three must stay in step.
            var l_fileName = $"STALKER_LostAlpha_DC_Patch_v{NewVersion}.exe";
            var l_links = await PCloud.GetFileLinkAsync($"/{l_fileName}").ConfigureAwait(false);

            var l_downloadLink = string.Empty;
            var l_minPing = long.MaxValue;

            // A strictly smaller ping replaces the link, so on a tie the first host wins.
            foreach (var l_host in l_links.Hosts)
            {
                var l_ping = await PingHelper.GetPingAsync($"http://{l_host}{l_links.Path}").ConfigureAwait(false);
                if (l_ping < l_minPing)
                {
                    l_minPing = l_ping;
                    l_downloadLink = $"https://{l_host}{l_links.Path}";
                }
            }

            var l_path = Path.Combine(PathHelper.Cache, l_fileName);

            // Any earlier client is cancelled before the field points at the new one.
            m_downloadClient?.CancelAsync();
            m_downloadClient = new WebClient();
            m_downloadClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            m_downloadClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            m_downloadClient.DownloadFileAsync(new Uri(l_downloadLink), l_path);
        }

        public override ICommand UpdateCommand
        {
            get
            {
                return new RelayCommand(UpdateExecute);
            }
        }

        public GameUpdate(Version p_newVersion) : base(p_newVersion)
        {
        }

        private async void WebClient_DownloadFileCompleted(object p_sender, AsyncCompletedEventArgs p_e)
        {
            if (p_e.Cancelled || p_e.Error != null)
            {
                File.Delete(Path.Combine(PathHelper.Cache, $"STALKER_LostAlpha_DC_Patch_v{NewVersion}.exe"));
                DownloadedPercent = 0;
                IsDownloading = false;
                return;
            }

            // The cloud hash is lowercased only for the comparison; the checksum file below keeps
            // it as received.
            var l_hash = await PCloud.GetFileHashAsync($"/STALKER_LostAlpha_DC_Patch_v{NewVersion}.exe").ConfigureAwait(false);

            var l_cloudHash = l_hash.Md5.ToLowerInvariant();
            var l_localHash = await HashHelper.GetFileHashAsync(Path.Combine(PathHelper.Cache, $"STALKER_LostAlpha_DC_Patch_v{NewVersion}.exe")).ConfigureAwait(false);

            if (l_cloudHash != l_localHash)
            {
                UiHelper.Execute(() => NotificationBox.Show(LocalizationHelper.GetLocalizationString("HashMismatch"), "Lost Alpha Configurator", MessageBoxButton.OK, NotificationBox.MessageBoxImage.Error));
                LogFactory.Log("Hash mismatch...", LogLevel.Error);
                IsDownloaded = false;
            }
            else
            {
                // Writes one line in md5sum format: the hash, then " *" and the file name, where
                // the asterisk marks binary mode.
                File.WriteAllText(Path.Combine(PathHelper.Cache, "IsMd5.md5"), $"{l_hash.Md5} *STALKER_LostAlpha_DC_Patch_v{NewVersion}.exe");
                IsDownloaded = true;
            }

            DownloadedPercent = 0;
            IsDownloading = false;
        }

        private void WebClient_DownloadProgressChanged(object p_sender, DownloadProgressChangedEventArgs p_e)
        {
            DownloadedPercent = p_e.ProgressPercentage;
        }

        private void UpdateExecute()
        {
            var l_process = new Process
            {
                //Launch downloaded EXE.
                StartInfo =
                {
                    FileName = Path.Combine(PathHelper.Cache, $"STALKER_LostAlpha_DC_Patch_v{NewVersion}.exe")
                },
                EnableRaisingEvents = true
            };

            // Exited fires only because EnableRaisingEvents is set, and the handler is attached
            // before Start so that a quick exit isn't missed.
            l_process.Exited += (p_sender, p_args) => UiHelper.Execute(() =>
            {
                // A nonzero exit code leaves the installer in the cache and this instance running;
                // in either case the Process is disposed.
                if (l_process.ExitCode == 0) //Process was closed succesfully.
                {
                    File.Delete(l_process.StartInfo.FileName);

                    // Released before the new instance starts, as in ConfiguratorUpdate.
                    App.Mutex.ReleaseMutex();
                    var l_ownerProcess = Process.GetCurrentProcess();
                    LogFactory.Log("Spawning new process.");

                    var l_newProcess = Process.Start(l_ownerProcess.MainModule.FileName);
                    LogFactory.Log($"New process ID is {l_newProcess?.Id}");
                    LogFactory.Log($"Closing old  running process {l_ownerProcess.Id}.");
                    l_ownerProcess.CloseMainWindow();
                    l_ownerProcess.Close();
                }

                l_process.Dispose(); //Dispose no longer needed process.
            });

            l_process.Start(); //Start process here.
        }
    }
}
