/*
 * Compares a WindowState with Normal, or with Maximized when any ConverterParameter is given.
 * Minimized gives false in both cases, and values that are not a WindowState pass through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters
{
    public class WindowStateToBooleanConverter : BaseValueConverter<WindowStateToBooleanConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            WindowState l_state;

            if (p_value is WindowState)
            {
                l_state = (WindowState)p_value;
            }
            else
            {
                return p_value;
            }

            return l_state == (p_parameter == null ? WindowState.Normal : WindowState.Maximized);
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            throw new NotImplementedException();
        }
    }
}
