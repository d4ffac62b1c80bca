/*
 * Lets a multi-value converter be used directly as a markup extension in XAML. Each subclass
 * supplies Convert and ConvertBack, and ProvideValue hands out one shared instance per subclass
 * type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LostAlphaConfigurator.Converters {
	/// <summary>
	/// Base converter for multi bindings.
	/// </summary>
	/// <typeparam name="T">Type of specific converter.</typeparam>
	public abstract class BaseMultiConverter<T> : MarkupExtension, IMultiValueConverter where T : class, new() {
		/// <summary>
		/// Static per closed generic type, so each T gets its own cached instance, created on the
		/// first ProvideValue.
		/// </summary>
		private static T m_converter;

		public abstract object Convert(object[] p_values, Type p_targetType, object p_parameter, CultureInfo p_culture);
		public abstract object[] ConvertBack(object p_value, Type[] p_targetType, object p_parameter, CultureInfo p_culture);

		public override object ProvideValue(IServiceProvider p_serviceProvider) {
			return m_converter ?? (m_converter = new T());
		}
	}
}
