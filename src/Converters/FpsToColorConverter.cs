/*
 * Picks a brush for an FPS impact level: 1 to 4 map to the Low, Average, High and VeryHigh
 * brushes. Anything else, including 0 or a value that is not a uint, maps to None.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace LostAlphaConfigurator.Converters {
	/// <summary>
	/// Not derived from the shared-instance base, so each instance carries its own brush settings.
	/// A brush property left unset makes Convert return null for that level.
	/// </summary>
	public class FpsToColorConverter : IValueConverter {
		public object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			if (!(p_value is uint))
				return None;

			var l_fpsImpact = (uint)p_value;
			switch (l_fpsImpact) {
				case 1:
					return Low;
				case 2:
					return Average;
				case 3:
					return High;
				case 4:
					return VeryHigh;
				default:
					return None;
			}
		}

		public object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}

		public SolidColorBrush Average { get; set; }
		public SolidColorBrush High { get; set; }
		public SolidColorBrush Low { get; set; }
		public SolidColorBrush None { get; set; }
		public SolidColorBrush VeryHigh { get; set; }
	}
}
