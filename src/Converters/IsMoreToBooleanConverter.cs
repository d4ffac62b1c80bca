/*
 * Returns true when the bound int is strictly greater than the converter parameter. For example, 5
 * with parameter 3 gives true, and 3 with 3 gives false.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters
{
    /// <summary>
    /// Convert an integer greater than the parameter to boolean value
    /// </summary>
    public class IsMoreToBooleanConverter : BaseValueConverter<IsMoreToBooleanConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (p_value is int)
            {
                int l_val = (int)p_value;
                // The parameter must already be a boxed int. A XAML string such as "3" fails this
                // test, and the input value is returned unchanged, as it is for any non-int value.
                if (p_parameter is int)
                {
                    int l_param = (int)p_parameter;
                    return (l_val > l_param);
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
