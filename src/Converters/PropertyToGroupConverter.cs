/*
 * Filters a list of BaseProperty objects down to those whose GroupId equals the group number
 * passed as a string parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using LostAlphaConfigurator.Models.Properties;

namespace LostAlphaConfigurator.Converters
{
    public class PropertyToGroupConverter : BaseValueConverter<PropertyToGroupConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            if (p_value is IList<BaseProperty> l_properties)
            {
                if ((p_parameter is string l_groupIdStr) && uint.TryParse(l_groupIdStr, out uint l_groupId))
                {
                    // For example, parameter "2" keeps the properties of group 2. The result is a
                    // lazy query that is re-evaluated on each enumeration. A value that is not a
                    // list, or a parameter that is not an unsigned number, returns the input
                    // unchanged.
                    return l_properties.Where(p_p => p_p.GroupId == l_groupId);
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
