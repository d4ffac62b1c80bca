/*
 * Negates a bool in both binding directions, so a two-way binding writes back the inverse of what
 * it shows.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters
{
    public class InvertBooleanConverter : BaseValueConverter<InvertBooleanConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (p_value is bool)
            {
                var l_val = (bool)p_value;

                return !l_val;
            }
            else
            {
                // Anything that is not a bool, including null, passes through unchanged.
                return p_value;
            }
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (p_value is bool)
            {
                var l_val = (bool)p_value;

                return !l_val;
            }
            else
            {
                return p_value;
            }
        }
    }
}
