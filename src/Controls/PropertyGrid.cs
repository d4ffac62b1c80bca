/*
 * Property list control that displays a PropertyCollection and drives that collection's view.
 * Setting Properties or toggling IsCategorized resets the view and, when categorized, groups and
 * sorts it by GroupId. Changes to Filter pass straight to the collection's name filter. A
 * PART_DragThumb in the template, when present, resizes the name column within 10 to 90 percent of
 * the control's width, and a double-click on it restores 300.
 */
using LostAlphaConfigurator.Collections;
using LostAlphaConfigurator.Models.Properties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LostAlphaConfigurator.Controls {
	public class PropertyGrid : Control {
		#region Public Properties

		#region DependencyProperty

		public bool CanChangeView {
			get => (bool)GetValue(CanChangeViewProperty);
			set => SetValue(CanChangeViewProperty, value);
		}

		public string Description {
			get => (string)GetValue(DescriptionProperty);
			set => SetValue(DescriptionProperty, value);
		}

		public string Filter {
			get => (string)GetValue(FilterProperty);
			set => SetValue(FilterProperty, value);
		}

		public bool IsCategorized {
			get => (bool)GetValue(IsCategorizedProperty);
			set => SetValue(IsCategorizedProperty, value);
		}

		public double NameColumnWidth {
			get => (double)GetValue(NameColumnWidthProperty);
			set => SetValue(NameColumnWidthProperty, value);
		}

		public DataTemplate NameTemplate {
			get => (DataTemplate)GetValue(NameTemplateProperty);
			set => SetValue(NameTemplateProperty, value);
		}

		public DataTemplateSelector NameTemplateSelector {
			get => (DataTemplateSelector)GetValue(NameTemplateSelectorProperty);
			set => SetValue(NameTemplateSelectorProperty, value);
		}

		public PropertyCollection Properties {
			get => (PropertyCollection)GetValue(PropertiesProperty);
			set => SetValue(PropertiesProperty, value);
		}

		public BaseProperty SelectedProperty {
			get => (BaseProperty)GetValue(SelectedPropertyProperty);
			set => SetValue(SelectedPropertyProperty, value);
		}

		#endregion

		#endregion

		#region Public Static Properties

		#region DependencyProperty

		public static readonly DependencyProperty CanChangeViewProperty;
		public static readonly DependencyProperty NameTemplateProperty;
		public static readonly DependencyProperty NameTemplateSelectorProperty;
		public static readonly DependencyProperty PropertiesProperty;
		public static readonly DependencyProperty SelectedPropertyProperty;
		public static readonly DependencyProperty FilterProperty;
		public static readonly DependencyProperty DescriptionProperty;
		public static readonly DependencyProperty IsCategorizedProperty;
		public static readonly DependencyProperty NameColumnWidthProperty;

		#endregion

		#endregion

		/// <summary>
		/// Defaults: categorized view on, name column 300 wide, CanChangeView off. Only Properties,
		/// Filter and IsCategorized register change callbacks.
		/// </summary>
		static PropertyGrid() {
			CanChangeViewProperty = DependencyProperty.Register("CanChangeView", typeof(bool), typeof(PropertyGrid), new PropertyMetadata(false));
			NameTemplateProperty = DependencyProperty.Register("NameTemplate", typeof(DataTemplate), typeof(PropertyGrid), new PropertyMetadata(null));
			NameTemplateSelectorProperty = DependencyProperty.Register("NameTemplateSelector", typeof(DataTemplateSelector), typeof(PropertyGrid), new PropertyMetadata(null));
			PropertiesProperty = DependencyProperty.Register("Properties", typeof(PropertyCollection), typeof(PropertyGrid),
				new UIPropertyMetadata(null, PropertiesChanged));
			SelectedPropertyProperty = DependencyProperty.Register("SelectedProperty", typeof(BaseProperty), typeof(PropertyGrid));
			FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(PropertyGrid), new UIPropertyMetadata(null, OnFilterChanged));
			DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(PropertyGrid), new PropertyMetadata(null));
			IsCategorizedProperty = DependencyProperty.Register("IsCategorized", typeof(bool), typeof(PropertyGrid),
				new UIPropertyMetadata(true, OnIsCategorizedChanged));
			NameColumnWidthProperty = DependencyProperty.Register("NameColumnWidth", typeof(double), typeof(PropertyGrid), new PropertyMetadata(300.0));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
		}

		#region Private Methods

		private void DragThumbDragDelta(object p_sender, DragDeltaEventArgs p_e) {
			// Clamps the new width between 10% and 90% of ActualWidth. Example: with ActualWidth
			// 1000 and width 300, a drag of +700 gives 900 and a drag of -250 gives 100.
			NameColumnWidth = Math.Min(Math.Max(ActualWidth * 0.1, NameColumnWidth + p_e.HorizontalChange), ActualWidth * 0.9);
		}

		private void DragThumbOnMouseDoubleClick(object p_sender, MouseButtonEventArgs p_e) {
			// Matches the registered default of NameColumnWidth.
			NameColumnWidth = 300.0;
		}

		private static void GetCategorizedProperties(PropertyCollection p_propertyItems) {
			// Grouping and sorting on the same GroupId path shows the groups in ascending order of
			// that key; the view resolves the path on each item.
			p_propertyItems.GroupBy("GroupId");
			p_propertyItems.SortBy("GroupId", ListSortDirection.Ascending);
		}

		private void InitializePropertyGrid(bool p_isCategorized) {
			LoadProperties(p_isCategorized);
		}

		private void LoadProperties(bool p_isCategorized) {
			// Clearing the filter first shows every property again. If Filter actually changes,
			// OnFilterChanged applies an empty text, which matches all. This runs even when
			// Properties is null, and OnFilterChanged tolerates that through its null-conditional
			// call.
			Filter = string.Empty;

			if (Properties == null) {
				return;
			}

			// Reset removes earlier groups and sorts, because GroupBy and SortBy only add; without
			// it, each toggle would stack another grouping.
			Properties.Reset();

			if (p_isCategorized) {
				GetCategorizedProperties(Properties);
			}

			// Re-evaluates the view so the new arrangement shows at once.
			Properties.Refresh();
		}

		private static void OnFilterChanged(DependencyObject p_o, DependencyPropertyChangedEventArgs p_e) {
			if (p_o is PropertyGrid propertyGrid) {
				propertyGrid.OnFilterChanged((string)p_e.OldValue, (string)p_e.NewValue);
			}
		}

		private static void OnIsCategorizedChanged(DependencyObject p_o, DependencyPropertyChangedEventArgs p_e) {
			if (p_o is PropertyGrid propertyGrid) {
				propertyGrid.OnIsCategorizedChanged((bool)p_e.OldValue, (bool)p_e.NewValue);
			}
		}

		private static void PropertiesChanged(DependencyObject p_d, DependencyPropertyChangedEventArgs p_e) {
			// A null new value is ignored, so the previous collection keeps whatever grouping was
			// applied to it.
			if (p_d is PropertyGrid propertyGrid && p_e.NewValue != null) {
				propertyGrid.InitializePropertyGrid(propertyGrid.IsCategorized);
			}
		}

		#endregion

		#region Overrides

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// Unhooks the previous thumb so that a reapplied template neither leaves handlers on
			// the old thumb nor doubles them.
			if (m_dragThumb != null) {
				m_dragThumb.DragDelta -= DragThumbDragDelta;
				m_dragThumb.MouseDoubleClick -= DragThumbOnMouseDoubleClick;
			}

			// A missing part gives null and disables resizing; a part of another type makes the
			// cast throw.
			m_dragThumb = (Thumb)GetTemplateChild("PART_DragThumb");

			if (m_dragThumb != null) {
				m_dragThumb.DragDelta += DragThumbDragDelta;
				m_dragThumb.MouseDoubleClick += DragThumbOnMouseDoubleClick;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// p_newValue must not be null, since the collection's filter lowers the text inside the
		/// filter delegate.
		/// </summary>
		protected virtual void OnFilterChanged(string p_oldValue, string p_newValue) {
			Properties?.Filter(p_newValue);
		}

		/// <summary>
		/// Rebuilds the view for the new mode. Turning categories off leaves only the Reset, so the
		/// list becomes flat.
		/// </summary>
		protected virtual void OnIsCategorizedChanged(bool p_oldValue, bool p_newValue) {
			InitializePropertyGrid(p_newValue);
		}

		#endregion

		#region Private Fields

		private Thumb m_dragThumb;

		#endregion
	}
}
