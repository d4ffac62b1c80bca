/*
 * Formats a double with a fixed number of decimals, given as an int parameter, and parses text
 * back to a double. Both directions use a point as the decimal separator.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters
{
    /// <summary>
    /// Convert double value to string with the given number of decimal digits
    /// </summary>
    public class NumberDecimalDigitsConverter : BaseValueConverter<NumberDecimalDigitsConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (p_value is double)
            {
                double l_val = (double)p_value;
                if (p_parameter is int)
                {
                    int l_param = (int)p_parameter;
                    // For example, 3.14159 with parameter 2 gives "3.14". Formatting uses the
                    // thread's current culture, and Replace turns a decimal comma into a point; a
                    // parameter that is not a boxed int returns the input unchanged.
                    return l_val.ToString(string.Format("F{0}", l_param)).Replace(",", ".");
                }
            }

            return p_value;
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            var l_val = p_value as string;

            // Commas are turned into points before parsing with the invariant culture, so "2,5"
            // and "2.5" both give 2.5. Text that does not parse is returned as it is.
            if ((l_val != null) && double.TryParse(l_val.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out var l_result))
            {
                return l_result;
            }

            return p_value;
        }
    }
}
