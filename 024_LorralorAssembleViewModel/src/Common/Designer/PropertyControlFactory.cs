/*
 * Creates WPF and DevComponents input controls of a requested type and seeds each one with a name,
 * width, label, initial value, range and read-only state. The many GetValueControl and GetControl
 * overloads all forward to one full GetValueControl, using double.MinValue to mean "no bound", -1
 * to mean "no width" and empty paths for combo boxes. GetBindedControl builds the same kinds of
 * controls, but binds a combo box's item list to a view model and translates labels through the
 * language resources. UpdateControl later refreshes an existing control from a port connector's
 * current value or limits, re-queuing itself on the control's UI thread when it is called from
 * another thread.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevComponents.WpfEditors;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Core.Controls.Wpf;
using Lorralor.Core.Globalization;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Common.Designer
{
    public class PropertyControlFactory
    {
        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public PropertyControlFactory()
        {          

        }
      
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width) where T : Control, new()
        {
            // The short overloads fill omitted arguments with the same defaults: double.MinValue
            // for both bounds (no range set), no list items, not read-only, no label, 0 decimal
            // places and empty list paths.
            return GetValueControl<T>(name, value, width, null, false, double.MinValue, double.MinValue, string.Empty, 0, string.Empty, string.Empty);
        }
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="label">The label.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, string label) where T : Control, new()
        {
            return GetValueControl<T>(name, value, width, null,false, double.MinValue, double.MinValue, label,0,string.Empty,string.Empty);
        }
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, bool isReadOnly) where T : Control, new()
        {
            return GetValueControl<T>(name, value, width, null, isReadOnly,double.MinValue, double.MinValue, string.Empty, 0, string.Empty, string.Empty);
        }
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, bool isReadOnly, double minValue, double maxValue) where T : Control, new()
        {
            return GetValueControl<T>(name, value, width, null, isReadOnly, minValue, maxValue, string.Empty, 0, string.Empty, string.Empty);
        }        
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, bool isReadOnly, double minValue, double maxValue, int decimalPlaces) where T : Control, new()
        {
            return GetValueControl<T>(name, value, width, null, isReadOnly, minValue, maxValue, string.Empty, decimalPlaces, string.Empty, string.Empty);
        }
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, IEnumerable listItems)  where T : Control, new(){
            return GetValueControl<T>(name, value, width, listItems, false, double.MinValue, double.MinValue, string.Empty, 0, string.Empty, string.Empty);
        }
        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="listItems">The list items.</param>
        /// <param name="listValuePath">The list value path.</param>
        /// <param name="listDisplayMemberPath">The list display member path.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, IEnumerable listItems,string listValuePath,string listDisplayMemberPath) where T : Control, new()
        {
            return GetValueControl<T>(name, value, width, listItems, false, double.MinValue, double.MinValue, string.Empty, 0, listValuePath, listDisplayMemberPath);
        }
        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <returns></returns>
        public static T GetControl<T>(string name, string label) where T : Control, new()
        {
            // Passes null as the value and -1 as the width, so the control keeps its default size
            // and only gets a name and, for content controls, a label.
            return GetValueControl<T>(name, null, -1, null, false, double.MinValue, double.MinValue, label, 0, string.Empty, string.Empty);
        }
        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="width">The width.</param>
        /// <returns></returns>
        public static T GetControl<T>(string name, string label, int width) where T : Control, new()
        {
            return GetValueControl<T>(name, null, width, null, false, double.MinValue, double.MinValue, label, 0, string.Empty, string.Empty);
        }
        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="width">The width.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns></returns>
        public static T GetControl<T>(string name, string label, int width, bool isReadOnly, double minValue, double maxValue) where T : Control, new()
        {
            return GetValueControl<T>(name, null, width, null, isReadOnly, minValue, maxValue, label, 0, string.Empty, string.Empty);
        }
        #region value

        /// <summary>
        /// Gets the value control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="listItems">The list items.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="label">The label.</param>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <param name="listValuePath">The list value path.</param>
        /// <param name="listDisplayMemberPath">The list display member path.</param>
        /// <returns></returns>
        public static T GetValueControl<T>(string name, object value, int width, IEnumerable listItems, bool isReadOnly, double minValue, double maxValue, string label, int decimalPlaces, string listValuePath, string listDisplayMemberPath) where T : Control, new()
        {
            // A null, empty or "." path all end up as an empty string. With empty paths a combo
            // box shows each item's ToString and uses the item itself as its SelectedValue.
            if (string.IsNullOrEmpty(listValuePath))
            {
                listValuePath = ".";
            }
            if (string.IsNullOrEmpty(listDisplayMemberPath))
            {
                listDisplayMemberPath = ".";
            }
            if (listValuePath == ".") listValuePath = string.Empty;
            if (listDisplayMemberPath == ".") listDisplayMemberPath = string.Empty;
            // Equivalent to new T(). The type checks below are separate ifs, so the control gets
            // every branch whose type test it passes.
            T value2 = Activator.CreateInstance<T>();
            value2.Name = name;
            value2.VerticalAlignment = VerticalAlignment.Center;
            // A width of -1 leaves Width at its WPF default (NaN), so the control sizes itself.
            if (width != -1)
            {
                value2.Width = (double)width;
            }
            // Only content controls (check boxes, radio buttons, buttons, labels) take a label; a
            // TextBox or ComboBox ignores it.
            if (value2 is ContentControl && !string.IsNullOrEmpty(label))
            {
                (value2 as ContentControl).Content = label;
            }
            if (value2 is ComboBox)
            {
                ComboBox comboBox = value2 as ComboBox;
                // The items and paths are set before SelectedValue, so the combo box can resolve
                // the value against its items.
                comboBox.ItemsSource = listItems;
                
                comboBox.DisplayMemberPath = listDisplayMemberPath;    //"DisplayString"
                comboBox.SelectedValuePath = listValuePath;   //"ValueString"
                if (value != null)
                {
                    comboBox.SelectedValue = value;
                }
            }
            if (value2 is TextBox)
            {
                if (value != null)
                {
                    (value2 as TextBox).Text = value.ToString();
                }
                (value2 as TextBox).IsReadOnly = isReadOnly;
            }
            if ((value2 is PasswordBox) && (value != null)) 
            {
                (value2 as PasswordBox).Password = value.ToString();
            }
            int result;
            double result2;
            if (value2 is IntegerInput)
            {
                IntegerInput integerInput = value2 as IntegerInput;
                integerInput.ShowClearButton = true;
                integerInput.WatermarkEnabled = true;
                integerInput.WatermarkBehavior = eWatermarkBehavior.AlwaysVisible;
                if (value != null)
                {
                    // A DoubleN with no value leaves the input empty so the watermark shows. A
                    // present value is truncated toward zero by the cast, so 3.9 becomes 3.
                    if (value is DoubleN)
                    {
                        if (((DoubleN)value).HasValue)
                        {
                            integerInput.Value = (int)((DoubleN)value).Value;
                        }
                    }
                    else if (int.TryParse(value.ToString(), out result))
                    {
                        integerInput.Value =result;
                    }
                    else
                    {
                        Log.Debug("Error parse, double to IntegerInput, DoubleN value: " + value.ToString() + ", prompt to BaseControl Watermarks.");
                        
                    }
                }
                integerInput.IsReadOnly = isReadOnly;
                if (minValue != -2.147483648E+09)
                {
                    integerInput.MinValue = (int)minValue;
                }
                if (maxValue != -2.147483648E+09)
                {
                    integerInput.MaxValue = (int)maxValue;
                }
            }
            if (value2 is DoubleInput)
            {
                DoubleInput doubleInput = value2 as DoubleInput;
                doubleInput.ShowClearButton = true;
                doubleInput.WatermarkEnabled = true;
                doubleInput.WatermarkBehavior = eWatermarkBehavior.AlwaysVisible;
                // With decimalPlaces 2 the format is "0.##"; with 0 or less it is "0".
                doubleInput.DisplayFormat = GetDisplayFormatForDecimalPlaces(decimalPlaces);
                
                if (value != null)
                {
                    if (value is DoubleN)
                    {
                        if (((DoubleN)value).HasValue)
                        {
                            doubleInput.Value = ((DoubleN)value).Value;
                        }
                    }
                    else if (double.TryParse(value.ToString(), out result2))
                    {
                        doubleInput.Value = result2;
                    }
                    else
                    {
                        Log.Debug("Error parse, double to DoubleInput, prompt to WatermarkText, DoubleN value: " + value.ToString() + ".");
                    }
                }
                doubleInput.IsReadOnly = isReadOnly;
                if (minValue != double.MinValue)
                {
                    doubleInput.MinValue = minValue;
                }
                if (maxValue != double.MinValue)
                {
                    doubleInput.MaxValue = maxValue;
                }
            }
            if (value2 is Slider)
            {
                Slider slider = value2 as Slider;
                int num3;
                // Only integer text is accepted, so "2.5" leaves the slider at its default value.
                if (value != null && int.TryParse(value.ToString(), out num3))
                {
                    slider.Value = (double)num3;
                }
                slider.IsEnabled = !isReadOnly;
                if (minValue != double.MinValue)
                {
                    slider.Minimum = minValue;
                }
                if (maxValue != double.MinValue)
                {
                    slider.Maximum = maxValue;
                }
                // Held repeat buttons first wait 500 ms and then repeat every 33 ms. Snapping to
                // ticks with TickFrequency 1 keeps the slider on whole numbers, even though
                // SmallChange is 0.1.
                slider.Delay = 500;
                slider.Interval = 33;
                slider.SmallChange = 0.1;
                slider.TickFrequency = 1.0;
                slider.LargeChange = 1.0;
                slider.TickPlacement = TickPlacement.BottomRight;
                slider.AutoToolTipPlacement = AutoToolTipPlacement.BottomRight;
                slider.IsSnapToTickEnabled = true;
            }
            if (value2 is AdvancedSlider)
            {
                AdvancedSlider advancedSlider = value2 as AdvancedSlider;
                double num4;
                // Unlike the Slider branch, this parses a double, so "2.5" is kept.
                if (value != null && double.TryParse(value.ToString(), out num4))
                {
                    advancedSlider.Value = num4;
                }
                advancedSlider.IsEnabled = !isReadOnly;
                if (minValue != double.MinValue)
                {
                    advancedSlider.MinValue = minValue;
                }
                if (maxValue != double.MinValue)
                {
                    advancedSlider.MaxValue = maxValue;
                }
                advancedSlider.NumberStyles = NumberStyles.AllowLeadingSign;
                advancedSlider.TextBoxReadOnly = false;
            }
            if (value2 is CheckBox)
            {
                bool boolValue;
                // bool.TryParse accepts only "true" or "false", in any case. Other values, such as
                // "1", leave IsChecked at its default.
                if (value != null && bool.TryParse(value.ToString(), out boolValue))
                {
                    (value2 as CheckBox).IsChecked = boolValue;
                }
                (value2 as CheckBox).IsEnabled = !isReadOnly;
            }
            if (value2 is RadioButton)
            {
                bool boolValue2;
                if (value != null && bool.TryParse(value.ToString(), out boolValue2))
                {
                    (value2 as RadioButton).IsChecked = boolValue2;
                }
                (value2 as RadioButton).IsEnabled = !isReadOnly;
            }
            return value2;
        }
        /// <summary>
        /// Gets the display format for decimal places.
        /// </summary>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <returns></returns>
        public static string GetDisplayFormatForDecimalPlaces(int decimalPlaces) {
            var displayFormat = new StringBuilder();
            if (decimalPlaces > 0)
            {
                displayFormat.Append('0');
                displayFormat.Append('.');
                for (int ii = 0; ii < decimalPlaces; ii++)
                {
                    displayFormat.Append('#');
                }
            }
            else
            {
                displayFormat.Append('0');
            }
            return displayFormat.ToString();
        }
        #endregion

        #region binder

        /// <summary>
        /// Gets the bind control with an two-way binding, The <paramref name="bindingObject"/> should be view model(as DataContext).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="bindingObject">The binding object.</param>
        /// <param name="listValuePath">The list value path.</param>
        /// <param name="listDisplayMemberPath">The list display member path.</param>
        /// <param name="bindingValue">The binding value.</param>
        /// <returns></returns>
        public static T GetBindedControl<T>(string name, object value, int width, object bindingObject, string listValuePath, string listDisplayMemberPath, string bindingValue) where T : Control, new(){
            // Forwards with no bounds, no label, 0 decimal places and not read-only. Only the
            // combo box branch uses bindingObject and bindingValue.
            return GetBindedControl<T>(name, value, width, bindingObject,false, double.MinValue,double.MinValue,string.Empty,false,0, listValuePath, listDisplayMemberPath, bindingValue);
        }
        /// <summary>
        /// Gets the bind control with an two-way binding, The <paramref name="bindingObject"/> should be view model(as DataContext).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">The width.</param>
        /// <param name="bindingObject">The binding object.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="label">The label.</param>
        /// <param name="isCorrectResourceLabel">if set to <c>true</c> [is label is a correct resource label].</param>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <param name="listValuePath">The list value path.</param>
        /// <param name="listDisplayMemberPath">The list display member path.</param>
        /// <param name="bindingValue">The binding value.</param>
        /// <returns></returns>
        public static T GetBindedControl<T>(string name, object value, int width, object bindingObject, bool isReadOnly, double minValue, double maxValue, string label, bool isCorrectResourceLabel, int decimalPlaces, string listValuePath, string listDisplayMemberPath, string bindingValue) where T : Control, new()
        {
            // Same path normalisation as GetValueControl: null, empty or "." all become an empty
            // path.
            if (string.IsNullOrEmpty(listValuePath))
            {
                listValuePath = ".";
            }
            if (string.IsNullOrEmpty(listDisplayMemberPath))
            {
                listDisplayMemberPath = ".";
            }
            if (listValuePath == ".") listValuePath = string.Empty;
            if (listDisplayMemberPath == ".") listDisplayMemberPath = string.Empty;
            T value2 = Activator.CreateInstance<T>();
            value2.Name = name;
            value2.VerticalAlignment = VerticalAlignment.Center;
            if (width != -1)
            {
                value2.Width = (double)width;
            }
            if (value2 is ContentControl && !string.IsNullOrEmpty(label))
            {
                string content;                
                // Unless the caller says the label is already final text, it is a resource key
                // suffix. For example, label "Gain" looks up "VLPropGain" in the current language,
                // and the lookup result is cast to string.
                if (isCorrectResourceLabel)
                {
                    content = label;
                }
                else
                {
                    content = (string) Languages.Current[
                        string.Format("VLProp{0}", label)
                        ];
                }
                Console.WriteLine("The label = " + label + ", translate into: " + content);
                (value2 as ContentControl).Content = content;
            }
            if (value2 is ComboBox)
            {
                ComboBox comboBox = value2 as ComboBox;                
                // Binds the combo box's ItemsSource to the property path in bindingValue on
                // bindingObject, instead of assigning a fixed list. Display and value paths are
                // set after that, and SelectedValue is set last.
                BindingFactory.Bind(bindingValue, bindingObject, comboBox, ItemsControl.ItemsSourceProperty);

                comboBox.DisplayMemberPath = listDisplayMemberPath;    //"DisplayString"                
                comboBox.SelectedValuePath = listValuePath;   //"ValueString"
                if (value != null)
                {
                    comboBox.SelectedValue = value;
                }
            }
            // Text boxes and the other controls below get only the initial value; nothing is bound
            // to them.
            if (value2 is TextBox)
            {
                if (value != null)
                {
                    (value2 as TextBox).Text = value.ToString();
                }
                (value2 as TextBox).IsReadOnly = isReadOnly;
            }
            if (value2 is IntegerInput)
            {
                IntegerInput integerInput = value2 as IntegerInput;
                integerInput.ShowClearButton = true;
                integerInput.WatermarkEnabled = true;
                integerInput.WatermarkBehavior = eWatermarkBehavior.AlwaysVisible;
                if (value != null)
                {
                    // Accepts a DoubleN (truncated to int), an int, a ushort or a byte. Any other
                    // type, including numeric text, leaves the input empty without logging.
                    if (value is DoubleN)
                    {
                        if (((DoubleN)value).HasValue)
                        {
                            integerInput.Value = (int)((DoubleN)value).Value;
                        }
                    }
                    else if (value is int)
                    {
                        integerInput.Value = (int)value;
                    }
                    else if (value is ushort)
                    {
                        integerInput.Value = (int)(ushort)value;
                    }
                    else if (value is byte)
                    {
                        integerInput.Value = (int)(byte)value;
                    }
                }
                integerInput.IsReadOnly = isReadOnly;
                if (minValue != -2.147483648E+09)
                {
                    integerInput.MinValue = (int)minValue;
                }
                if (maxValue != -2.147483648E+09)
                {
                    integerInput.MaxValue = (int)maxValue;
                }
            }
            if (value2 is DoubleInput)
            {
                DoubleInput doubleInput = value2 as DoubleInput;
                doubleInput.ShowClearButton = true;
                doubleInput.WatermarkEnabled = true;
                doubleInput.WatermarkBehavior = eWatermarkBehavior.AlwaysVisible;

                
                // Produces the same string as GetDisplayFormatForDecimalPlaces, for example "0.##"
                // for 2 places.
                StringBuilder displayFormat = new StringBuilder();
                displayFormat.Append('0');
                if (decimalPlaces > 0)
                {
                    displayFormat.Append('.');
                    for (int ii = 0; ii < decimalPlaces; ii++)
                    {
                        displayFormat.Append('#');
                    }
                }
                doubleInput.DisplayFormat = displayFormat.ToString();

                if (value != null)
                {
                    if (value is DoubleN)
                    {
                        if (((DoubleN)value).HasValue)
                        {
                            doubleInput.Value = ((DoubleN)value).Value;
                        }
                    }
                    else
                    {
                        // Unboxing needs a boxed double here. A boxed int or a string throws
                        // InvalidCastException.
                        doubleInput.Value = (double)value;
                    }
                }
                doubleInput.IsReadOnly = isReadOnly;
                if (minValue != double.MinValue)
                {
                    doubleInput.MinValue = minValue;
                }
                if (maxValue != double.MinValue)
                {
                    doubleInput.MaxValue = maxValue;
                }
            }
            if (value2 is Slider)
            {
                Slider slider = value2 as Slider;
                int intValue;
                if (value != null && int.TryParse(value.ToString(), out intValue))
                {
                    slider.Value = (double)intValue;
                }
                slider.IsEnabled = !isReadOnly;
                if (minValue != double.MinValue)
                {
                    slider.Minimum = minValue;
                }
                if (maxValue != double.MinValue)
                {
                    slider.Maximum = maxValue;
                }
                slider.Delay = 500;
                slider.Interval = 33;
                slider.SmallChange = 0.1;
                slider.TickFrequency = 1.0;
                slider.LargeChange = 1.0;
                slider.TickPlacement = TickPlacement.BottomRight;
                slider.AutoToolTipPlacement = AutoToolTipPlacement.BottomRight;
                slider.IsSnapToTickEnabled = true;
            }
            if (value2 is AdvancedSlider)
            {
                AdvancedSlider advancedSlider = value2 as AdvancedSlider;
                int intValue;
                // This path parses the AdvancedSlider value as an int, so fractional text leaves
                // it unset, unlike GetValueControl.
                if (value != null && int.TryParse(value.ToString(), out intValue))
                {
                    advancedSlider.Value = (double)intValue;
                }
                advancedSlider.IsEnabled = !isReadOnly;
                if (minValue != double.MinValue)
                {
                    advancedSlider.MinValue = minValue;
                }
                if (maxValue != double.MinValue)
                {
                    advancedSlider.MaxValue = maxValue;
                }
                advancedSlider.NumberStyles = NumberStyles.AllowLeadingSign;
                advancedSlider.TextBoxReadOnly = false;
            }
            // There is no RadioButton or PasswordBox handling in this path, so those controls get
            // no value and no read-only state.
            if (value2 is CheckBox)
            {
                bool boolValue;
                if (value != null && bool.TryParse(value.ToString(), out boolValue))
                {
                    (value2 as CheckBox).IsChecked = boolValue;
                }
                (value2 as CheckBox).IsEnabled = !isReadOnly;
            }
            return value2;
        } 
        #endregion

        #region update port connector value
        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="port">The port.</param>
        /// <param name="connector">The connector.</param>
        /// <param name="types">The types.</param>
        public static void UpdateControl(Control control, PortBase port,  PortConnectorEntry connector, UpdateTypes types)
        {

            // Can be called from any thread; the work is moved to the control's dispatcher when
            // needed.
            updateControl(control, port, connector, types);
        }
        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="port">The port.</param>
        /// <param name="connector">The connector.</param>
        /// <param name="types">The types.</param>
        private static void updateControl(Control control, PortBase port, PortConnectorEntry connector, UpdateTypes types)
        {
            // The connector is read before the control is checked for null, so connector must be
            // non-null even when control is null.
            PortConnector portConnector = connector.Connector;
            if (control != null)
            {
                // Off the UI thread, the same call is queued on the control's dispatcher and this
                // call returns at once. The update then runs later on the UI thread, where
                // CheckAccess passes.
                if (!control.Dispatcher.CheckAccess())
                {
                    control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<Control, PortBase, PortConnectorEntry, UpdateTypes>(updateControl), control, port, connector, types);
                }
                else
                {
                    // Connectors of the InverterString value type leave the control unchanged.
                    if (portConnector.ValueType != Lorralor.Assemble.Model.Connect.PortConnectorValueTypes.InverterString)
                    {
                        var valueString = PortBase.GetValueString(portConnector);
                        DoubleN value = portConnector.Value;
                        if (control is ComboBox)
                        {
                            ComboBox cb = control as ComboBox;
                            // Each branch tests types with ==, so one call applies either the
                            // value or the limits. A combined Value | Limits matches neither.
                            if (types == UpdateTypes.Value)
                            {
                                cb.ToolTip = valueString;
                                // With no value, the selection is cleared and the port's value
                                // text is written to Text.
                                if (value.HasValue)
                                {
                                    cb.SelectedValue = value.Value;
                                }
                                else
                                {
                                    //ok, port not connect.show watermark.
                                    cb.SelectedIndex = -1;
                                    cb.Text = PortBase.GetValueString(portConnector);
                                }
                            }
                        }
                        else if (control is Slider)
                        {
                            Slider slider = control as Slider;
                            if (types == UpdateTypes.Value)
                            {
                                slider.ToolTip = valueString;
                                var intv = 0;
                                // A missing value moves the slider to 0. A present value is
                                // truncated, so 7.8 becomes 7.
                                if (value.HasValue)
                                {
                                    intv = (int)value.Value;
                                }
                                slider.Value = intv;
                            }
                            if (types == UpdateTypes.Limits)
                            {
                                slider.Minimum = portConnector.Min;
                                slider.Maximum = portConnector.Max;
                            }
                        }
                        else if (control is AdvancedSlider)
                        {
                            AdvancedSlider slider = control as AdvancedSlider;
                            if (types == UpdateTypes.Value)
                            {
                                slider.ToolTip = valueString;
                                var intv = 0;
                                if (value.HasValue)
                                {
                                    intv = (int)value.Value;
                                }
                                slider.Value = intv;
                            }
                            if (types == UpdateTypes.Limits)
                            {
                                slider.MinValue = portConnector.Min;
                                slider.MaxValue = portConnector.Max;
                            }
                        }
                        else if (control is CheckBox)
                        {
                            CheckBox cb = control as CheckBox;
                            if (types == UpdateTypes.Value)
                            {
                                cb.ToolTip = PortBase.GetValueString(portConnector);
                                // Checked means the value differs from the connector's Min. For
                                // example, with Min 0, a value of 1 gives true and 0 gives false.
                                // With no value the box becomes indeterminate (null).
                                if (value.HasValue)
                                {
                                    cb.IsChecked = (value.Value != portConnector.Min);
                                }
                                else
                                {
                                    //ok, port not connect.show watermark.
                                    cb.IsChecked = null;
                                }
                            }
                        }
                        else if (control is System.Windows.Controls.Button)
                        {
                            // Buttons, labels and text boxes only show the port's value text and
                            // ignore limit updates.
                            if (types == UpdateTypes.Value)
                            {
                                (control as System.Windows.Controls.Button).Content = valueString;

                            }
                        }
                        else if (control is System.Windows.Controls.Label)
                        {
                            if (types == UpdateTypes.Value)
                            {
                                (control as System.Windows.Controls.Label).Content = valueString;

                            }
                        }
                        else if (control is System.Windows.Controls.TextBox)
                        {
                            if (types == UpdateTypes.Value)
                            {
                                (control as System.Windows.Controls.TextBox).Text = valueString;

                            }
                        }
                        else if (control is DevComponents.WpfEditors.IntegerInput)
                        {
                            DevComponents.WpfEditors.IntegerInput intInput = control as DevComponents.WpfEditors.IntegerInput;
                            if (types == UpdateTypes.Value)
                            {
                                // With no value, the input is cleared and the watermark shows the
                                // DoubleN's NullReason text.
                                if (value.HasValue)
                                {
                                    intInput.Value = (int)value.Value;
                                }
                                else
                                {
                                    //ok, port not connect.show watermark.
                                    intInput.Value = null;
                                    intInput.WatermarkText = value.NullReason.ToString();
                                }
                            }
                            if (types == UpdateTypes.Limits)
                            {
                                // Limits are truncated to int, so a connector Max of 10.7 becomes
                                // 10.
                                intInput.MinValue = (int)portConnector.Min;
                                intInput.MaxValue = (int)portConnector.Max;
                            }

                        }
                        else if (control is DevComponents.WpfEditors.DoubleInput)
                        {
                            DevComponents.WpfEditors.DoubleInput doubleInput = control as DevComponents.WpfEditors.DoubleInput;
                            if (types == UpdateTypes.Value)
                            {
                                if (value.HasValue)
                                {
                                    doubleInput.Value = value.Value;
                                }
                                else
                                {
                                    //ok, port not connect.show watermark.
                                    doubleInput.Value = null;
                                    doubleInput.WatermarkText = value.NullReason.ToString();
                                }
                            }
                            if (types == UpdateTypes.Limits)
                            {
                                doubleInput.MinValue = portConnector.Min;
                                doubleInput.MaxValue = portConnector.Max;
                                // A limits update also refreshes the display format from the
                                // connector's decimal places, for example "0.#" for 1.
                                doubleInput.DisplayFormat = GetDisplayFormatForDecimalPlaces(portConnector.DecimalPlaces);
                            }

                        }
                    }
                   
                }
            }
        } 
        #endregion

        /// <summary>
        /// An update type to be transferred to updatecontrol method.
        /// </summary>
        [Flags]
        public enum UpdateTypes
        {
            /// <summary>
            /// The value
            /// </summary>
            Value=1,
            /// <summary>
            /// The limits
            /// </summary>
            Limits=2
        }
    }
}
