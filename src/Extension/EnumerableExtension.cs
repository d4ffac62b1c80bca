/*
 * Lazily yields the first element for each distinct key, in source order, and skips later elements
 * with a repeated key.
 */
using System;
using System.Collections.Generic;

namespace LostAlphaConfigurator.Extension {
	public static class EnumerableExtension {
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> p_source, Func<TSource, TKey> p_keySelector) {
			var l_knownKeys = new HashSet<TKey>();
			foreach (var l_element in p_source)
				if (l_knownKeys.Add(p_keySelector.Invoke(l_element)))
					yield return l_element;
		}
	}
}
