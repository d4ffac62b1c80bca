/*
 * Tells whether an item container is the last item in its ItemsControl or, when the control groups
 * its items, the last item in its own group. Only the first bound value, the container, is read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LostAlphaConfigurator.Models.Properties;

namespace LostAlphaConfigurator.Converters
{
    public class IsLastItemInContainerConverter : IMultiValueConverter
    {
        public object Convert(object[] p_values, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            DependencyObject l_container = p_values[0] as DependencyObject;
            if (l_container != null)
            {
                var l_itemsControl = ItemsControl.ItemsControlFromItemContainer(l_container);
                if (l_itemsControl != null)
                {
                    // The grouped case only handles ListBoxItems whose content is a BaseProperty.
                    // The group is found by comparing its Name with the property's GroupId as
                    // strings, so a group named 3 matches GroupId 3.
                    if(l_itemsControl.IsGrouping)
                    {
                        var l_listBoxItem = p_values[0] as ListBoxItem;
                        if (l_listBoxItem != null && l_listBoxItem.Content is BaseProperty l_baseProperty)
                        {
                            var l_group = l_itemsControl.Items.Groups?.FirstOrDefault(p_g => (p_g as CollectionViewGroup).Name.ToString() == l_baseProperty.GroupId.ToString()) as CollectionViewGroup;
                            if (l_group != null)
                            {
                                return l_group.Items.IndexOf(l_baseProperty) == l_group.ItemCount - 1;
                            }
                        }
                    }
                    else
                    {
                        // For example, the third of three items has index 2, which equals 3 - 1,
                        // so the result is true.
                        return (l_itemsControl.ItemContainerGenerator.IndexFromContainer(l_container) == l_itemsControl.Items.Count - 1);
                    }
                }
            }

            // Any path that cannot decide returns false, such as having no container, no owning
            // control or no matching group.
            return false;
        }

        public object[] ConvertBack(object p_value, Type[] p_targetTypes, object p_parameter, CultureInfo p_culture)
        {
            throw new NotImplementedException();
        }
    }
}
