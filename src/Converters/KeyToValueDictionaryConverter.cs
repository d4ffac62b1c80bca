/*
 * Reads and writes entries of a key-value list, using the key given as ConverterParameter. It
 * derives from DependencyObject so that Settings can itself be set by a binding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LostAlphaConfigurator.Converters
{
    public class KeyToValueDictionaryConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(nameof(Settings), typeof(List<KeyValuePair<string, object>>), typeof(KeyToValueDictionaryConverter),
                new PropertyMetadata(null));

        public List<KeyValuePair<string, object>> Settings
        {
            get => (List<KeyValuePair<string, object>>)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (Settings == null || !(p_parameter is string l_key))
            {
                return null;
            }

            // When no key matches, FirstOrDefault yields a default pair, so the result is null.
            // When several pairs share a key, the first one wins.
            return Settings.FirstOrDefault(p_s => p_s.Key == l_key).Value;
        }

        public object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            var l_key = p_parameter as string;

            if (l_key == null)
            {
                return p_value;
            }

            // The key must already exist, because with no match FindIndex returns -1 and the
            // indexer throws. Settings must also be set by this point.
            var l_index = Settings.FindIndex(p_s => p_s.Key == l_key);

            // KeyValuePair is immutable, so the entry is replaced rather than edited. The list
            // keeps its order, and the new value is also returned to the binding.
            Settings[l_index] = new KeyValuePair<string, object>(l_key, p_value);

            return Settings[l_index].Value;
        }
    }
}
