/*
 * Treats the bound string as a localization key and returns the text LocalizationHelper gives for
 * it. Null, empty, whitespace and non-string values pass through unchanged, and only the forward
 * direction is supported.
 */
using System;
using System.Globalization;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator.Converters
{
    public class KeyToResourcesConverter : BaseValueConverter<KeyToResourcesConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            var l_value = p_value as string;

            if((l_value != null) && (!string.IsNullOrWhiteSpace(l_value)))
            {
                return LocalizationHelper.GetLocalizationString(l_value);
            }
            else
            {
                return p_value;
            }
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            throw new NotImplementedException();
        }
    }
}
