/*
 * Combines multi-binding values into one bool that is true unless some bound bool is false.
 * Entries that are not bools are skipped, so an array with no bools gives true.
 */
using System;
using System.Globalization;
using System.Linq;

namespace LostAlphaConfigurator.Converters {
	public class AllBooleanConverter : BaseMultiConverter<AllBooleanConverter> {
		public override object Convert(object[] p_values, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			return p_values.OfType<bool>().All(p_v => p_v);
		}

		public override object[] ConvertBack(object p_value, Type[] p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
