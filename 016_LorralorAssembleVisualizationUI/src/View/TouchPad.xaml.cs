/*
 * A WPF numeric keypad that builds a number from on-screen buttons or numpad keys, then either
 * writes it to a Connector or returns it from a dialog as a password. The digit handlers share
 * Value, _commaClicked, _commaIndex and _isFirstClick. The first key of an entry clears the shown
 * value. Digits typed before the decimal key shift the whole part left, and digits typed after it
 * are added at ever smaller place values. takeValue clamps the result to the connector's range and
 * stores it, or in password mode closes the parent Window with DialogResult true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Visualization.UI.Display;

namespace Lorralor.Assemble.Visualization.UI.View
{
    /// <summary>
    /// Interaktionslogik für TouchPad.xaml
    /// </summary>
    public partial class TouchPad : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChangedImpl

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChangedImpl

        /// <summary>
        /// Filled by takeValue in password mode; double.MinValue stands for an empty entry there.
        /// </summary>
        public double Password = double.MinValue;

        /// <summary>
        /// Every set resets Password. Only setting true changes the UI: it relabels the submit
        /// button from the resource and swaps the visible display to the password box.
        /// </summary>
        public bool PasswordModus
        {
            get { return _pwModus; }
            set
            {
                _pwModus = value;
                Password = int.MinValue;
                if (!_pwModus) return;
                takeValue.Content = Globals.GetResourceValue("Lorralor.Assemble.Buttons.Submit");
                dcValuePwd.Visibility = Visibility.Visible;
                dcValue.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Dropping the connector means takeValue will no longer write back, though it still calls
        /// DisplayGlobals.SendMethod.
        /// </summary>
        public void Reset()
        {
            _valueConnector = null;
            ResetValue();
        }

        /// <summary>
        /// Back to the start state: empty value, the next fractional digit lands in the tenths, and
        /// the next key replaces rather than appends.
        /// </summary>
        private void ResetValue()
        {
            Value = null;
            _commaIndex = 10;
            _commaClicked = false;
            _isFirstClick = true;
        }

        /// <summary>
        /// Both branches load the connector's NewValue. The decimal key is enabled only when
        /// DecimalPlaces is positive, so whole-number connectors accept integers from the buttons.
        /// </summary>
        public Connector ValueConnector
        {
            get { return _valueConnector; }

            set
            {
                _valueConnector = value;

                if (_valueConnector == null) return;

                if (_valueConnector.DecimalPlaces > 0)
                {
                    komma.IsEnabled = true;
                    Value = _valueConnector.NewValue;
                }
                else
                {
                    komma.IsEnabled = false;
                    Value = _valueConnector.NewValue;
                }
            }
        }

        #region Property Value //Double

        /// <summary>
        ///     The <see cref="Value" /> property's name.
        /// </summary>
        public const string ValuePropertyName = "Value";

        private double? _value;
        private bool _overwrite = true;
        private bool _isFirstClick = true;
        /// <summary>
        /// Divisor for the next fractional digit: 10 for tenths, 100 for hundredths, and so on.
        /// </summary>
        private double _commaIndex = 10d;

        /// <summary>
        /// The setter mirrors the value into the password box (an empty string when null) and
        /// raises PropertyChanged so bindings on this DataContext refresh.
        /// </summary>
        public double? Value
        {
            get { return _value; }

            set
            {
                _value = value;
                dcValuePwd.Password = _value.ToString();
                OnPropertyChanged(ValuePropertyName);
            }
        }

        #endregion Property Value //Double

        /// <summary>
        /// Covers only the digit and decimal buttons; the sign, step, clear and action buttons are
        /// not checked.
        /// </summary>
        public bool IsButtonFocused
        {
            get
            {
                return komma.IsFocused || nullC.IsFocused ||
                       eins.IsFocused || zwei.IsFocused || drei.IsFocused ||
                       vier.IsFocused || fuenf.IsFocused ||
                       sechs.IsFocused || sieben.IsFocused || acht.IsFocused ||
                       neun.IsFocused;
            }
        }


        public TouchPad()
        {
            InitializeComponent();
            // Binds the XAML directly to this control's own properties, such as Value.
            DataContext = this;
        }

        /// <summary>
        /// Discards a preloaded value, such as the connector's, on the first key so typing starts
        /// from empty instead of appending to it.
        /// </summary>
        private void CheckFirstClick()
        {
            if (!_isFirstClick) return;
            Value = null;
            _isFirstClick = false;
        }

        /// <summary>
        /// Before the decimal, 12 becomes 12*10+7 = 127. After it, with _commaIndex 10, 12 becomes
        /// 12.7 and the index rises to 100, so a second 7 gives 12.77.
        /// </summary>
        private void sieben_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 7;
            else
            {
                Value = (Value ?? 0) + 7/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        /// <summary>
        /// Same scheme as sieben_Click with the digit 8; the other digit handlers below differ only
        /// in the digit.
        /// </summary>
        private void acht_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 8;
            else
            {
                Value = (Value ?? 0) + 8/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void neun_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 9;
            else
            {
                Value = (Value ?? 0) + 9/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void vier_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 4;
            else
            {
                Value = (Value ?? 0) + 4/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void fuenf_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 5;
            else
            {
                Value = (Value ?? 0) + 5/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void sechs_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 6;
            else
            {
                Value = (Value ?? 0) + 6/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void eins_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 1;
            else
            {
                Value = (Value ?? 0) + 1/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void zwei_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 2;
            else
            {
                Value = (Value ?? 0) + 2/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        private void drei_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10 + 3;
            else
            {
                Value = (Value ?? 0) + 3/_commaIndex;
                _commaIndex = _commaIndex*10;
            }
        }

        /// <summary>
        /// After the decimal, a zero adds nothing but still advances _commaIndex, so 1, decimal, 0,
        /// 5 gives 1.05 rather than 1.5.
        /// </summary>
        private void null_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            if (!_commaClicked)
                Value = (Value ?? 0)*10;
            else
                _commaIndex = _commaIndex*10;
        }

        /// <summary>
        /// Calls CheckFirstClick, so pressing the decimal first clears the value and the next digit
        /// yields 0.x. _commaIndex is not reset, so a second press keeps the current place.
        /// </summary>
        private void komma_Click(object sender, RoutedEventArgs e)
        {
            CheckFirstClick();
            _commaClicked = true;
        }

        /// <summary>
        /// Hides the parent without writing anything back; Value and _commaIndex stay as they are.
        /// The parent must be a UIElement.
        /// </summary>
        private void closeIt_Click(object sender, RoutedEventArgs e)
        {
            _commaClicked = false;
            ((UIElement) Parent).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// In password mode the parent must be a Window shown as a dialog, because setting
        /// DialogResult requires that.
        /// </summary>
        private void takeValue_Click(object sender, RoutedEventArgs e)
        {
            if (_pwModus)
            {
                Password = Value ?? double.MinValue;
                ((Window) Parent).DialogResult = true;
                ((Window) Parent).Close();
                return;
            }
            else
            {
                // Leaves fractional mode so the next entry starts with whole-number digits.
                _commaClicked = false;
                if (_valueConnector != null)
                {
                    double min = _valueConnector.MinValue;
                    double max = _valueConnector.MaxValue;
                    if (Value > max)
                    {
                        Value = max;
                    }
                    if (Value < min)
                    {
                        Value = min;
                    }
                    _valueConnector.NewValue = Convert.ToDouble(Value);
                }
                // Runs whether or not a connector is set.
                DisplayGlobals.SendMethod();
            }
            ((UIElement) Parent).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Steps by one regardless of decimal state. It leaves _isFirstClick untouched, so a loaded
        /// value can be nudged, but a later digit then still replaces it.
        /// </summary>
        private void minus_Click(object sender, RoutedEventArgs e)
        {
            Value = (Value ?? 0) - 1;
        }

        private void plus_Click(object sender, RoutedEventArgs e)
        {
            Value = (Value ?? 0) + 1;
        }

        private void clear_Click(object sender, RoutedEventArgs e)
        {
            ResetValue();
        }

        /// <summary>
        /// Negates the value; an empty value becomes zero.
        /// </summary>
        private void plusminus_Click(object sender, RoutedEventArgs e)
        {
            Value = (Value ?? 0) * -1;
        }

        /// <summary>
        /// Only numpad keys are mapped, not the top-row digits. Enter submits and Escape closes.
        /// Multiply and Separator are caught and ignored, and other keys fall through.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Decimal:
                    komma_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad0:
                    null_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad1:
                    eins_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad2:
                    zwei_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad3:
                    drei_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad4:
                    vier_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad5:
                    fuenf_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad6:
                    sechs_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad7:
                    sieben_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad8:
                    acht_Click(sender, new RoutedEventArgs());
                    break;
                case Key.NumPad9:
                    neun_Click(sender, new RoutedEventArgs());
                    break;
                case Key.Add:
                    plus_Click(sender, new RoutedEventArgs());
                    break;
                case Key.Subtract:
                    minus_Click(sender, new RoutedEventArgs());
                    break;
                case Key.Return:
                    takeValue_Click(sender, new RoutedEventArgs());
                    break;
                case Key.Escape:
                {
                    closeIt_Click(sender, new RoutedEventArgs());
                    break;
                }
                case Key.Multiply:
                    break;
                case Key.Separator:
                    break;
            }
        }

        /// <summary>
        /// Takes keyboard focus whenever the pad is shown, so KeyUp receives the numpad keys.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Focus();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        /// <summary>
        /// LayoutUpdated fires on every layout pass, so focus is pulled back to the pad after each
        /// one.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            Focus();
        }

        private Connector _valueConnector;
        private bool _pwModus;
        /// <summary>
        /// True from the decimal key until submit, close or clear; it selects which formula the
        /// digit handlers use.
        /// </summary>
        private bool _commaClicked;
    }
}
