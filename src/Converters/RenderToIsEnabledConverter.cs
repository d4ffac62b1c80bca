/*
 * Decides whether an option that needs a given renderer level is enabled. It compares the bound
 * int to the number in the current "renderer" select property of the graphics view model.
 */
using System;
using System.Globalization;
using System.Linq;
using LostAlphaConfigurator.Models.Properties;
using LostAlphaConfigurator.Services;

namespace LostAlphaConfigurator.Converters
{
    public class RenderToIsEnabledConverter : BaseValueConverter<RenderToIsEnabledConverter>
    {
        public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            int l_val;

            if (p_value is int)
            {
                l_val = (int)p_value;
            }
            else
            {
                return false;
            }

            // If there are no properties, or no "renderer" SelectProperty, the option stays
            // enabled.
            if (!(IoC.GraphicsViewModel.Properties?.FirstOrDefault(p_p => p_p.Property == "renderer") is SelectProperty l_render))
            {
                return true;
            }

            // Removes "renderer_r" from the value and compares the numbers: with "renderer_r2",
            // level 2 is enabled and level 3 is not. A value that does not parse leaves the option
            // enabled, while a non-int input disables it.
            if (int.TryParse(l_render.Value.Replace("renderer_r", string.Empty), out var l_valRender))
            {
                return l_val <= l_valRender;
            }

            return true;
        }

        public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture)
        {
            throw new NotImplementedException();
        }
    }
}
