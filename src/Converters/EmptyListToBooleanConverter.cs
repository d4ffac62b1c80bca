/*
 * Reports whether a bound list is empty, or, when a parameter is given, whether it is non-empty.
 */
using System;
using System.Collections;
using System.Globalization;

namespace LostAlphaConfigurator.Converters {
	public class EmptyListToBooleanConverter : BaseValueConverter<EmptyListToBooleanConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// A value that is not an IList, null included, counts as empty: true without a
			// parameter, false with one.
			if (!(p_value is IList))
				return p_parameter == null;

			var l_list = (IList)p_value;
			// E.g. a list of 3 items gives false without a parameter and true with one.
			return p_parameter == null ? l_list.Count == 0 : l_list.Count != 0;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
