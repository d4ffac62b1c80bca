/*
 * Returns Visible for Normal when there is no parameter, or for Maximized when any non-null
 * parameter is given, and Collapsed otherwise. Two elements bound with and without a parameter are
 * therefore never both visible, and both are collapsed when the window is minimized.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters
{
    public class WindowStateToVisibilityConverter : BaseValueConverter<WindowStateToVisibilityConverter>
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
                // Values that are not a WindowState are returned unchanged.
                return p_value;
            }

            if(p_parameter != null)
            {
                return l_state == WindowState.Maximized ? Visibility.Visible : Visibility.Collapsed;
            }

            return l_state == WindowState.Normal ? Visibility.Visible : Visibility.Collapsed;
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            throw new NotImplementedException();
        }
    }
}
