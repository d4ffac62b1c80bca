/*
 * Counts a double's decimal places, capped at 15; e.g. 2.25 gives 2.
 */
using System;

namespace LostAlphaConfigurator.Extension {
	public static class DoubleExtension {
		public static int GetDecimalCount(this double p_val) {
			var i = 0;
			while (i < 15 && Math.Abs(Math.Round(p_val, i) - p_val) > 0)
				++i;

			return i;
		}
	}
}
