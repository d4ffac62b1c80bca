/*
 * Returns the index of the first element that matches the predicate, or -1 when none does,
 * including for an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LostAlphaConfigurator.Extension {
	public static class ListExtension {
		public static int FindIndex<TSource>(this IList<TSource> p_source, Func<TSource, bool> p_keySelector) {
			for (var i = 0; i < p_source.Count; ++i)
				if (p_keySelector.Invoke(p_source.ElementAt(i)))
					return i;

			return -1;
		}
	}
}
