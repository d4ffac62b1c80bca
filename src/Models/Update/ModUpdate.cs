/*
 * An update entry that takes its download and update commands from a ModInfo. The version
 * constructor leaves both commands and ModInfo null, and the ModInfo constructor leaves NewVersion
 * null.
 */
using System;
using System.Windows.Input;
using LostAlphaConfigurator.Cloud;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models.Update
{
    public class ModUpdate : BaseUpdate
    {
        public override ICommand DownloadCommand { get; }
        public override ICommand UpdateCommand { get; }

        public ModInfo ModInfo { get; }

        public ModUpdate(Version p_newVersion) : base(p_newVersion)
        {
        }

        public ModUpdate(ModInfo p_modInfo)
        {
            ModInfo = p_modInfo;
            DownloadCommand = p_modInfo.DownloadModCommand;
            UpdateCommand = p_modInfo.UpdateModCommand;
        }
    }
}
