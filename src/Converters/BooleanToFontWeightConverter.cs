/*
 * Maps a bound bool to a font weight: true gives Bold and false gives Normal.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters {
	public class BooleanToFontWeightConverter : BaseValueConverter<BooleanToFontWeightConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// Values that are not bools, including null, pass through unchanged.
			if (!(p_value is bool))
				return p_value;

			var l_val = (bool)p_value;
			return l_val ? FontWeights.Bold : FontWeights.Normal;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
