/*
 * Shared state for an update entry: a target NewVersion, DownloadedPercent and the IsDownloaded
 * and IsDownloading flags, which subclasses drive from their download callbacks, plus the abstract
 * download and update commands each subclass supplies. The parameterless constructor leaves
 * NewVersion null, which is what ModUpdate's ModInfo constructor relies on.
 */
using System;
using System.Windows.Input;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models.Update
{
    public abstract class BaseUpdate : BaseViewModel
    {
        private int m_downloadedPercent;
        private bool m_isDownloaded;
        private bool m_isDownloading;

        public abstract ICommand DownloadCommand { get; }

        public int DownloadedPercent
        {
            get => m_downloadedPercent;
            set
            {
                Set(ref m_downloadedPercent, value);
            }
        }

        public bool IsDownloaded
        {
            get => m_isDownloaded;
            set
            {
                Set(ref m_isDownloaded, value);
            }
        }

        public bool IsDownloading
        {
            get => m_isDownloading;
            set
            {
                Set(ref m_isDownloading, value);
            }
        }

        public Version NewVersion { get; set; }

        public abstract ICommand UpdateCommand { get; }

        protected BaseUpdate(Version p_newVersion)
        {
            NewVersion = p_newVersion;
        }

        protected BaseUpdate()
        {

        }
    }
}
