/*
 * Turns multi-binding values into a Visibility: Visible when at least one bound bool is true,
 * Collapsed when none is, including when no entry is a bool.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace LostAlphaConfigurator.Converters {
	public class AnyBooleanToVisibilityConverter : BaseMultiConverter<AnyBooleanToVisibilityConverter> {
		public override object Convert(object[] p_values, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// A non-null parameter of any value swaps the result, so inputs true,false with a
			// parameter give Collapsed.
			if (p_parameter == null)
				return p_values.OfType<bool>().Any(p_v => p_v) ? Visibility.Visible : Visibility.Collapsed;

			return p_values.OfType<bool>().Any(p_v => p_v) ? Visibility.Collapsed : Visibility.Visible;
		}

		public override object[] ConvertBack(object p_value, Type[] p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
