/*
 * Returns Visible when the bound int is greater than the parameter, and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters
{
    /// <summary>
    /// Convert an integer greater than the parameter to Visibility value
    /// </summary>
    public class IsMoreToVisibilityConverter : BaseValueConverter<IsMoreToVisibilityConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (p_parameter != null && p_value is int)
            {
                int l_val = (int)p_value;
                int l_param;
                // The parameter is parsed from its string form, so both "2" written in XAML and a
                // boxed 2 work; value 2 with parameter 2 gives Collapsed. A null or unparseable
                // parameter, or a non-int value, returns the input unchanged.
                if (int.TryParse(p_parameter.ToString(), out l_param))
                {
                    return (l_val > l_param) ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return p_value;
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            throw new NotImplementedException();
        }
    }
}
