/*
 * Shows an element when a bound list is empty and hides it otherwise; a non-null parameter
 * reverses this, so the element shows only for a non-empty list.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;

namespace LostAlphaConfigurator.Converters {
	public class EmptyListToVisibilityConverter : BaseValueConverter<EmptyListToVisibilityConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// Anything that is not an IList, including null, is treated as an empty list.
			if (!(p_value is IList))
				return p_parameter == null ? Visibility.Visible : Visibility.Collapsed;

			var l_list = (IList)p_value;

			// E.g. a 2-item list gives Collapsed without a parameter and Visible with one.
			return p_parameter == null ? l_list.Count == 0 ? Visibility.Visible : Visibility.Collapsed : l_list.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
