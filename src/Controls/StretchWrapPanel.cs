/*
 * Wrap panel that splits the available width into equal columns no wider than ItemWidth,
 * stretching each child to the column width and a fixed ItemHeight. MeasureOverride computes the
 * column width and stores it in m_childSize. ArrangeOverride then uses m_childSize to place
 * children left to right, starting a new row when the next child would overflow.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LostAlphaConfigurator.Controls {
	public class StretchWrapPanel : Panel {
		#region Public Properties

		public double ItemHeight {
			get => (double)GetValue(ItemHeightProperty);
			set => SetValue(ItemHeightProperty, value);
		}

		public double ItemWidth {
			get => (double)GetValue(ItemWidthProperty);
			set => SetValue(ItemWidthProperty, value);
		}

		#endregion

		#region Public Static Properties

		public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
			"ItemHeight", typeof(double), typeof(StretchWrapPanel), new PropertyMetadata(300.0, PropertyChanged));

		public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
			"ItemWidth", typeof(double), typeof(StretchWrapPanel), new PropertyMetadata(500.0, PropertyChanged));

		#endregion

		#region Overrides

		protected override Size ArrangeOverride(Size p_finalSize) {
			var xProgress = 0.0;
			var yProgress = 0.0;

			foreach(UIElement item in Children) {
				var nextX = xProgress + m_childSize;
				if (nextX > p_finalSize.Width) {
					xProgress = 0.0;
					yProgress += ItemHeight;
				}

				item.Arrange(new Rect(new Point(xProgress, yProgress), new Size(m_childSize, ItemHeight)));

				// After a wrap, the child just placed sits at x 0, so the next one starts at
				// m_childSize.
				xProgress = nextX <= p_finalSize.Width ? nextX : m_childSize;
			}

			return p_finalSize;
		}

		protected override Size MeasureOverride(Size p_constraint) {
			var maxSize = new Size(0, 0);

			// Example: width 1200 and ItemWidth 500 give ceil(2.4) = 3 columns of 400. An
			// unbounded width gives one column of ItemWidth.
			var columnCount = double.IsPositiveInfinity(p_constraint.Width) ? 1 : Math.Max(1, Math.Ceiling(p_constraint.Width / ItemWidth));
			m_childSize = p_constraint.Width = double.IsPositiveInfinity(p_constraint.Width) ? ItemWidth : p_constraint.Width / columnCount;

			foreach (UIElement item in Children) {
				// p_constraint is a local copy whose Width now holds the column width, so each
				// child is measured at one column's width.
				item.Measure(p_constraint);
				maxSize.Width = Math.Max(maxSize.Width, item.DesiredSize.Width);
				maxSize.Height = Math.Max(maxSize.Height, item.DesiredSize.Height);
			}

			maxSize.Width = double.IsPositiveInfinity(p_constraint.Width) ? maxSize.Width : p_constraint.Width;
			// Height comes from the row count, not from the children: 7 children in 3 columns give
			// 3 rows, which is 900 with the default ItemHeight.
			maxSize.Height = Math.Ceiling(Children.Count / columnCount) * ItemHeight;

			return maxSize;
		}

		#endregion

		#region Private Static Methods

		private static void PropertyChanged(DependencyObject p_d, DependencyPropertyChangedEventArgs p_e) {
			var panel = (StretchWrapPanel)p_d;
			// A change to ItemWidth or ItemHeight redoes the column split.
			panel.InvalidateMeasure();
			panel.InvalidateVisual();
		}

		#endregion

		#region Private Fields

		private double m_childSize;

		#endregion
	}
}
