/*
 * Maps a bound bool to a Visibility, with optional inversion; values that are not bools are
 * returned as they came.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters {
	public class BooleanToVisibilityConverter : BaseValueConverter<BooleanToVisibilityConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			if (!(p_value is bool))
				return p_value;

			var l_val = (bool)p_value;
			// Without a parameter, true gives Visible and false gives Collapsed; any non-null
			// parameter flips this, so true gives Collapsed.
			return p_parameter == null ? l_val ? Visibility.Visible : Visibility.Collapsed : l_val ? Visibility.Collapsed : Visibility.Visible;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
