using System;
using System.Windows;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Infrastructures;
using static LostAlphaConfigurator.Services.IoC;
using Microsoft.Win32;

namespace LostAlphaConfigurator.Helpers
{
    public static class GameHelper
    {
        public static Version GetInstalledGameVersion()
        {
            // On 64-bit Windows the key is read from the WOW6432Node branch, where HKLM entries
            // written by 32-bit programs are redirected.
            var l_key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\{(Environment.Is64BitOperatingSystem ? @"WOW6432Node\" : string.Empty)}GSC Game World\STALKER-LADC");

            if (l_key != null)
            {
                using (l_key)
                if (Version.TryParse(l_key.GetValue("InstallVers")?.ToString(), out var l_version))
                {
                    return l_version;
                }

                LogFactory.Log("Incorrect version...", LogLevel.Warning);
                return new Version(9, 9, 9, 9);
            }

            // The key is absent, so the warning is shown on the UI thread and null is returned.
            UiHelper.Execute(()=>NotificationBox.Show(LocalizationHelper.GetLocalizationString("InstalledIncorrect"), "Lost Alpha Configurator", MessageBoxButton.OK, NotificationBox.MessageBoxImage.Warning));
            return null;
        }
    }
}
