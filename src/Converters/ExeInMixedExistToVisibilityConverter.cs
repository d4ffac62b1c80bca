/*
 * Shows an element only when the file named by the converter parameter exists in the game's
 * bins/bins_mixed folder; the bound value plays no part.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator.Converters {
	public class ExeInMixedExistToVisibilityConverter : BaseValueConverter<ExeInMixedExistToVisibilityConverter> {
		public override object Convert(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			var l_param = p_parameter as string;
			// A null, non-string, empty or whitespace parameter gives Collapsed without touching
			// the disk. Otherwise the file check runs on every conversion.
			return l_param != null && !string.IsNullOrWhiteSpace(l_param) ? File.Exists(Path.Combine(PathHelper.GamePath, "bins", "bins_mixed", l_param)) ? Visibility.Visible : Visibility.Collapsed : Visibility.Collapsed;
		}

		public override object ConvertBack(object p_value, Type p_targetType, object p_parameter, CultureInfo p_culture) {
			throw new NotImplementedException();
		}
	}
}
