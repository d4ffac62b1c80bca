/*
 * Provides small UI utilities: swapping the application's theme resource dictionary, and running
 * delegates on the application's dispatcher either blocking until they finish or returning a task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LostAlphaConfigurator.Infrastructures.UI;

namespace LostAlphaConfigurator.Helpers {
	public static class UiHelper {
		public static void ChangeTheme(Theme p_theme) {
			var l_dictionary = new ResourceDictionary();
			switch (p_theme) {
				case Theme.Blue:
					// Each supported Theme maps to Resources/Themes/<name>.xaml; e.g. Theme.Dark
					// loads Resources/Themes/Dark.xaml. An unknown value throws before any
					// resources change.
					l_dictionary.Source = new Uri($"Resources/Themes/{Theme.Blue}.xaml", UriKind.Relative);
					break;
				case Theme.Light:
					l_dictionary.Source = new Uri($"Resources/Themes/{Theme.Light}.xaml", UriKind.Relative);
					break;
				case Theme.Dark:
					l_dictionary.Source = new Uri($"Resources/Themes/{Theme.Dark}.xaml", UriKind.Relative);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(p_theme), p_theme, null);
			}

			var l_app = Application.Current;
			// The current theme is found by its source prefix and replaced at the same index,
			// which keeps its lookup precedence among the merged dictionaries. When no theme is
			// loaded yet, the new one is appended.
			var l_curVal = l_app.Resources.MergedDictionaries.FirstOrDefault(p_d => p_d.Source?.OriginalString.StartsWith("Resources/Themes") ?? false);
			if (l_curVal != null) {
				var l_index = l_app.Resources.MergedDictionaries.IndexOf(l_curVal);
				l_app.Resources.MergedDictionaries.Remove(l_curVal);
				l_app.Resources.MergedDictionaries.Insert(l_index, l_dictionary);
				return;
			}

			l_app.Resources.MergedDictionaries.Add(l_dictionary);
		}

		public static void Execute(Action p_action) {
			Application.Current.Dispatcher.Invoke(p_action);
		}

		public static T Execute<T>(Func<T> p_action) {
			return Application.Current.Dispatcher.Invoke(p_action);
		}

		public static Task ExecuteAsync(Action p_action) {
			return Application.Current.Dispatcher.InvokeAsync(p_action).Task;
		}

		public static Task<T> ExecuteAsync<T>(Func<T> p_action) {
			return Application.Current.Dispatcher.InvokeAsync(p_action).Task;
		}
	}
}
