using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace LostAlphaConfigurator.Converters {
	/// <summary>
	/// Converter for multi-bindings, binds the placement of ToolTips to the centre of the
	/// placement target.
	/// </summary>
	public class CenterToolTipConverter : BaseMultiConverter<CenterToolTipConverter> {
		public override object Convert(object[] p_values, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			// An unresolved binding in any slot gives NaN instead of failing the double casts.
			if (p_values.FirstOrDefault(p_v => p_v == DependencyProperty.UnsetValue) != null)
				return double.NaN;

			// Slot 0 is the target width and slot 1 the tooltip width. For example, 200 and 80
			// give 60.
			var l_width = (double)p_values[0];
			var l_child = (double)p_values[1];

			return l_width / 2 - l_child / 2;
		}

		public override object[] ConvertBack(object p_value, Type[] p_targetTypes, object p_parameter, CultureInfo p_culture) {
			throw new NotSupportedException();
		}
	}
}
