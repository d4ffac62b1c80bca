/*
 * Turns a rendering group id into its localized name. It compares the uint with the uint values of
 * the Rendering.Groups members General, Styling, Optimization and Advanced, and looks up the
 * matching GraphicsTab.Group string.
 */
using System;
using System.Globalization;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator.Converters {
	public class GroupIdToTextConverter : BaseValueConverter<GroupIdToTextConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// Only a boxed uint is handled; an int or the enum value itself passes through
			// unchanged.
			if (!(p_value is uint))
				return p_value;

			var l_groupIndex = (uint)p_value;
			if (l_groupIndex == (uint)Infrastructures.Data.Rendering.Groups.General)
				return LocalizationHelper.GetLocalizationString("GraphicsTab.Group.General");
			if (l_groupIndex == (uint)Infrastructures.Data.Rendering.Groups.Styling)
				return LocalizationHelper.GetLocalizationString("GraphicsTab.Group.Styling");
			if (l_groupIndex == (uint)Infrastructures.Data.Rendering.Groups.Optimization)
				return LocalizationHelper.GetLocalizationString("GraphicsTab.Group.Optimization");
			if (l_groupIndex == (uint)Infrastructures.Data.Rendering.Groups.Advanced)
				return LocalizationHelper.GetLocalizationString("GraphicsTab.Group.Advanced");

			// An id that matches none of the four groups is returned as it came.
			return p_value;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
