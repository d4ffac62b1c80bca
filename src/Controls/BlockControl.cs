/*
 * Draws a half-transparent overlay over its content while IsBlock is true, with a caption bound to
 * Text. OnApplyTemplate fetches three named template parts, binds the caption and sets the
 * starting state without animation. Later IsBlock changes go through IsBlockPropertyChanged, which
 * fades the border and switches visibility and visual state. A change made before the template is
 * applied is only stored in the property, and OnApplyTemplate picks it up when it runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Xaml;

namespace LostAlphaConfigurator.Controls
{
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBlock))]
    public class BlockControl : ContentControl
    {
        public static readonly DependencyProperty IsBlockProperty =
            DependencyProperty.Register(nameof(IsBlock), typeof(bool), typeof(BlockControl),
                new PropertyMetadata(false, IsBlockPropertyChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(BlockControl),
                new PropertyMetadata(null));

        /// <summary>
        /// These template parts are cached by OnApplyTemplate. They stay null until a template is
        /// applied, and the change callback checks for that before animating.
        /// </summary>
        private Border m_partBorder;
        private TextBlock m_partText;
        private StackPanel m_partContent;

        public bool IsBlock
        {
            get => (bool)GetValue(IsBlockProperty);
            set => SetValue(IsBlockProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_partBorder = (Border)GetTemplateChild("PART_Border");
            m_partText = (TextBlock)GetTemplateChild("PART_Text");
            // The template must name its panel exactly "Part_Content", since this name is not
            // declared by a TemplatePart attribute. All three parts are required, and a missing
            // one throws below.
            m_partContent = (StackPanel)GetTemplateChild("Part_Content");

            if ((m_partBorder == null) || (m_partText == null) || (m_partContent == null))
            {
                throw new XamlException("Template error");
            }

            // Bindings
            var l_binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(nameof(Text))
            };

            // The binding is made from code with this control as its source, so the caption
            // follows Text for as long as this template is in use.
            BindingOperations.SetBinding(m_partText, TextBlock.TextProperty, l_binding);

            if (m_partBorder != null)
            {
                // The initial state is applied without animation. When blocked, the border and
                // panel are visible and the border is at 0.5 opacity; otherwise both are collapsed
                // and the border is fully transparent.
                m_partContent.Visibility = IsBlock ? Visibility.Visible : Visibility.Collapsed;
                m_partBorder.Visibility = IsBlock ? Visibility.Visible : Visibility.Collapsed;
                m_partBorder.Opacity = IsBlock ? 0.5 : 0;

                VisualStateManager.GoToElementState(m_partBorder, IsBlock ? "Active" : "Inactive", false);
            }
        }

        private static void IsBlockPropertyChanged(DependencyObject p_d, DependencyPropertyChangedEventArgs p_e)
        {
            var l_control = (BlockControl)p_d;

            // This is skipped before the template exists and in the designer, and OnApplyTemplate
            // applies the current value instead.
            if ((l_control.m_partBorder == null) || DesignerProperties.GetIsInDesignMode(l_control))
            {
                return;
            }

            // Fades the border opacity from its current value to 0.5 or 0 over one second.
            var l_opacityAnimation = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromSeconds(1)),
                To = (bool)p_e.NewValue ? 0.5 : 0,
            };

            // Switches Visibility at a chosen moment. When blocking, the border is shown at 0 s so
            // the fade-in can be seen; when unblocking, it is collapsed at 1 s, once the fade-out
            // has finished.
            var l_visibilityAnimation = new ObjectAnimationUsingKeyFrames()
            {
                RepeatBehavior = new RepeatBehavior(1),
                KeyFrames =
                {
                    new DiscreteObjectKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds((bool)p_e.NewValue ? 0 : 1)),
                        Value = (bool)p_e.NewValue ? Visibility.Visible : Visibility.Collapsed,
                    }
                }
            };

            // Both animations hold their final values after they end, so they take over from the
            // Visibility and Opacity set locally in OnApplyTemplate.
            l_control.m_partBorder.BeginAnimation(VisibilityProperty, l_visibilityAnimation);
            l_control.m_partBorder.BeginAnimation(OpacityProperty, l_opacityAnimation);
            // The content panel switches at once, without waiting for the animation.
            l_control.m_partContent.Visibility = (bool)p_e.NewValue ? Visibility.Visible : Visibility.Collapsed;

            VisualStateManager.GoToElementState(l_control.m_partBorder, (bool)p_e.NewValue ? "Active" : "Inactive", false);
        }
    }
}
