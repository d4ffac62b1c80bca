/*
 * Switches the UI language by setting the default culture for new threads and swapping the merged
 * resource dictionary whose source starts with the localization prefix; Russian picks ru-RU and
 * every other value picks en-US. GetLocalizationString reads the same application resources and
 * returns the key itself when there is no entry.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using LostAlphaConfigurator.Infrastructures;

namespace LostAlphaConfigurator.Helpers
{
    public static class LocalizationHelper
    {
        public static void ChangeLanguage(Language p_language)
        {
            var l_resource = new ResourceDictionary();

            if (p_language == Language.Russian)
            {
                // These defaults apply to threads that have no culture set explicitly; ModHelper
                // reads DefaultThreadCurrentCulture to choose its ini keys.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru-RU");
                l_resource.Source = new Uri("Resources/Localization/lang.ru-RU.xaml", UriKind.Relative);
            }
            else
            {
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
                l_resource.Source = new Uri("Resources/Localization/lang.xaml", UriKind.Relative);
            }

            var l_currentResource = Application.Current.Resources.MergedDictionaries.FirstOrDefault(p_d => p_d?.Source?.OriginalString.StartsWith("Resources/Localization/lang") == true);

            if (l_currentResource != null)
            {
                // Inserting at the old dictionary's index before removing it keeps its position,
                // and so its precedence: if the old one is at index 2, the new one lands at 2, the
                // old moves to 3 and is then removed.
                Application.Current.Resources.MergedDictionaries.Insert(Application.Current.Resources.MergedDictionaries.IndexOf(l_currentResource), l_resource);
                Application.Current.Resources.MergedDictionaries.Remove(l_currentResource);
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(l_resource);
            }
        }

        public static string GetLocalizationString(string p_key)
        {
            if (Application.Current.Resources.Contains(p_key))
            {
                // A resource under this key that isn't a string returns null, not the key.
                return Application.Current.Resources[p_key] as string;
            }

            return p_key;
        }
    }
}
