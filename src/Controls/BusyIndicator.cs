/*
 * Shows or hides the template's border part according to IsBusy, and moves it to the Active or
 * Inactive visual state. OnApplyTemplate applies the current value once the template exists, and
 * the change callback handles later changes. Both do nothing if the template has no PART_Border.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LostAlphaConfigurator.Controls
{
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator),
                new PropertyMetadata(false, IsBusyPropertyChanged));

        private Border m_partBorder;

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_partBorder = (Border)GetTemplateChild("PART_Border");

            // PART_Border is optional; without it the control only shows its content.
            if (m_partBorder != null)
            {
                VisualStateManager.GoToElementState(m_partBorder, IsBusy ? "Active" : "Inactive", false);
                m_partBorder.Visibility = IsBusy ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void IsBusyPropertyChanged(DependencyObject p_d, DependencyPropertyChangedEventArgs p_e)
        {
            var l_control = (BusyIndicator)p_d;

            // Before the template is applied, and in the designer, the change is left for
            // OnApplyTemplate to pick up.
            if ((l_control.m_partBorder == null) || DesignerProperties.GetIsInDesignMode(l_control))
            {
                return;
            }

            // The state changes without transitions, so the border appears or disappears at once.
            if (!(bool)p_e.NewValue)
            {
                VisualStateManager.GoToElementState(l_control.m_partBorder, "Inactive", false);
                l_control.m_partBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                VisualStateManager.GoToElementState(l_control.m_partBorder, "Active", false);
                l_control.m_partBorder.Visibility = Visibility.Visible;
            }
        }
    }
}
