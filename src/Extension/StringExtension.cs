/*
 * Parses a string as a double using the invariant culture and any number style, and returns NaN
 * instead of throwing when parsing fails, e.g. for null.
 */
using System.Globalization;

namespace LostAlphaConfigurator.Extension {
	public static class StringExtension {
		public static double GetDouble(this string p_stringValue) {
			return double.TryParse(p_stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var l_res) ? l_res : double.NaN;
		}
	}
}
