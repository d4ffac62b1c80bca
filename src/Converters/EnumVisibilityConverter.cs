/*
 * Shows an element only when a bound enum value equals the parameter. ConvertBack writes the
 * parameter back when it is a defined value of the target enum.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters {
	public class EnumVisibilityConverter : BaseValueConverter<EnumVisibilityConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// A missing value or parameter yields UnsetValue, so the binding chooses no
			// visibility.
			if (p_parameter == null || p_value == null)
				return DependencyProperty.UnsetValue;

			// A parameter not defined in the value's enum type also gives Collapsed.
			return Enum.IsDefined(p_value.GetType(), p_parameter) && p_parameter.Equals(p_value) ? Visibility.Visible : Visibility.Collapsed;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			if (p_parameter != null && Enum.IsDefined(p_targetType, p_parameter))
				return p_parameter;

			return DependencyProperty.UnsetValue;
		}
	}
}
