using System;
using System.Windows;
using System.Windows.Markup;

namespace LostAlphaConfigurator.Helpers
{
    /// <summary>
    /// {helpers:Localization Key}: the localized string of the key, following language changes
    /// </summary>
    public class LocalizationExtension : MarkupExtension
    {
        public LocalizationExtension(string p_key)
        {
            Key = p_key;
        }

        [ConstructorArgument("p_key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider p_serviceProvider)
        {
            return new DynamicResourceExtension(Key).ProvideValue(p_serviceProvider);
        }
    }
}
