/*
 * Spin box for a double Value that is kept between Minimum and Maximum and rounded to
 * NumberDecimalDigits. Its template must provide an input TextBox plus up and down buttons.
 * OnApplyTemplate binds the TextBox to Value and routes the buttons, the Up and Down arrow keys
 * and the mouse wheel into steps of SmallChange. Every write to Value passes through coercion, so
 * a step past a bound lands on the bound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace LostAlphaConfigurator.Controls {
	[TemplatePart(Name = "PART_Input", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
	public class NumericUpDown : UserControl {
		#region Public Properties

		public double LargeChange {
			get => (double)GetValue(LargeChangeProperty);
			set => SetValue(LargeChangeProperty, value);
		}

		public double Maximum {
			get => (double)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}

		public double Minimum {
			get => (double)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}

		public int NumberDecimalDigits {
			get => (int)GetValue(NumberDecimalDigitsProperty);
			set => SetValue(NumberDecimalDigitsProperty, value);
		}

		public double SmallChange {
			get => (double)GetValue(SmallChangeProperty);
			set => SetValue(SmallChangeProperty, value);
		}

		public double Value {
			get => (double)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		#endregion

		#region Public Static Properties

		public static readonly DependencyProperty MaximumProperty;
		public static readonly DependencyProperty MinimumProperty;
		public static readonly DependencyProperty ValueProperty;

		public static readonly DependencyProperty LargeChangeProperty;
		public static readonly DependencyProperty NumberDecimalDigitsProperty;
		public static readonly DependencyProperty SmallChangeProperty;

		#endregion

		/// <summary>
		/// Defaults: range -10 to 10, Value 0, two decimal digits, SmallChange 1, LargeChange 5.
		/// Value binds two-way unless a binding says otherwise.
		/// </summary>
		static NumericUpDown() {
			MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(10.0));
			MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(-10.0));

			ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValueCallback), ValidateValueCallback);

			LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(NumericUpDown), new PropertyMetadata(5.0));
			NumberDecimalDigitsProperty = DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(NumericUpDown), new PropertyMetadata(2));
			SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(NumericUpDown), new PropertyMetadata(1.0));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
		}

		#region Private Methods

		/// <summary>
		/// Strict comparisons disable the down and up commands once Value sits exactly on a bound.
		/// </summary>
		private bool CanDownExecute() {
			return Value > Minimum;
		}

		private bool CanUpExecute() {
			return Value < Maximum;
		}

		/// <summary>
		/// Rounds first, then clamps, so a clamped result equals the bound exactly. Example with
		/// the defaults: 3.14159 becomes 3.14, and 25.678 becomes 25.68 and then 10. Changing
		/// Minimum, Maximum or NumberDecimalDigits does not re-coerce Value, since those properties
		/// register no callback.
		/// </summary>
		private static object CoerceValueCallback(DependencyObject p_d, object p_baseValue) {
			var l_control = (NumericUpDown)p_d;
			var l_value = Math.Round((double)p_baseValue, l_control.NumberDecimalDigits);

			if (l_value < l_control.Minimum)
				l_value = l_control.Minimum;

			if (l_value > l_control.Maximum)
				l_value = l_control.Maximum;

			return l_value;
		}

		private void DownExecute() {
			Value -= SmallChange;
		}

		private void UpExecute() {
			Value += SmallChange;
		}

		/// <summary>
		/// Rejects null and any value whose string form does not parse as a double.
		/// </summary>
		private static bool ValidateValueCallback(object p_value) {
			return p_value != null && double.TryParse(p_value.ToString(), out _);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Throws if any of the three parts is missing or of the wrong type, since the as casts
		/// then yield null. UpCommand and DownCommand exist only after this runs.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			m_partInput = GetTemplateChild("PART_Input") as TextBox;
			m_partUpButton = GetTemplateChild("PART_UpButton") as ButtonBase;
			m_partDownButton = GetTemplateChild("PART_DownButton") as ButtonBase;

			if (m_partInput == null || m_partUpButton == null || m_partDownButton == null)
				throw new XamlParseException("Template Error");

			UpCommand = new ViewModels.Base.RelayCommand(UpExecute, CanUpExecute);
			DownCommand = new ViewModels.Base.RelayCommand(DownExecute, CanDownExecute);

			m_partInput.InputBindings.Add(new KeyBinding(UpCommand, Key.Up, ModifierKeys.None));
			m_partInput.InputBindings.Add(new KeyBinding(DownCommand, Key.Down, ModifierKeys.None));
			// A positive Delta steps up, and anything else, including zero, steps down. Coercion
			// keeps the result in range even though CanExecute is not consulted. Marking the event
			// handled stops ancestors from also handling the wheel.
			MouseWheel += (p_sender, p_args) => {
				if (p_args.Delta > 0) {
					Focus();
					Value += SmallChange;
					// Refreshes the button's enabled state after a change made outside the
					// command.
					UpCommand.RaiseCanExecute();
				} else {
					Focus();
					Value -= SmallChange;
					DownCommand.RaiseCanExecute();
				}
				p_args.Handled = true;
			};

			// Typed text reaches Value 500 ms after typing pauses. The format is fixed here, so
			// with two digits 3.5 shows as 3.50. A later change to NumberDecimalDigits alters
			// rounding but not the displayed format until the template is applied again.
			m_partInput.SetBinding(TextBox.TextProperty, new Binding {
				Path = new PropertyPath("Value"),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Mode = BindingMode.TwoWay,
				Delay = 500,
				StringFormat = string.Format("F{0}", NumberDecimalDigits)
			});

			m_partUpButton.Command = UpCommand;
			m_partDownButton.Command = DownCommand;
		}

		#endregion

		#region Private Properties

		private ViewModels.Base.RelayCommand UpCommand { get; set; }
		private ViewModels.Base.RelayCommand DownCommand { get; set; }

		#endregion

		#region Private Fields

		private ButtonBase m_partDownButton;
		private TextBox m_partInput;
		private ButtonBase m_partUpButton;

		#endregion
	}
}
