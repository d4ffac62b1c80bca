/*
 * Turns an FPS impact level into localized text: each level from 0 to 4 maps to its
 * GraphicsTab.ImpactOnFps resource string, looked up through LocalizationHelper.
 */
using System;
using System.Globalization;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator.Converters {
	public class FpsToTextConverter : BaseValueConverter<FpsToTextConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// Only a boxed uint is handled; any other value, such as an int, passes through
			// unchanged.
			if (!(p_value is uint))
				return p_value;

			var l_fpsImpact = (uint)p_value;
			switch (l_fpsImpact) {
				case 0:
					return LocalizationHelper.GetLocalizationString("GraphicsTab.ImpactOnFps.None");
				case 1:
					return LocalizationHelper.GetLocalizationString("GraphicsTab.ImpactOnFps.Low");
				case 2:
					return LocalizationHelper.GetLocalizationString("GraphicsTab.ImpactOnFps.Average");
				case 3:
					return LocalizationHelper.GetLocalizationString("GraphicsTab.ImpactOnFps.High");
				case 4:
					return LocalizationHelper.GetLocalizationString("GraphicsTab.ImpactOnFps.VeryHigh");
				default:
					// Levels above 4 come back as the raw number; e.g. 7 is returned as 7, not as
					// text.
					return l_fpsImpact;
			}
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
