/*
 * Lets the user edit the value or values stored on a logic-designer connection for one or two
 * dependency properties, through several alternative input panels (range combo box, check box,
 * slider, numeric inputs). Configure stores the connection, properties and display name, fills
 * every control from the connection through SetCurrentValues, and then removes the panels that do
 * not fit the source and sink value types. User edits return through the change handlers into the
 * SetConnectionValue overloads. These write to each connection from
 * LogicDesignerViewModel.ChangeAllList whose sink and source value types match ParentConnection,
 * or only to ParentConnection when that list is null. Configure has to run before any handler
 * fires, since the handlers read ValueProperty and ParentConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.LogicDesigner.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.DataAcquisition.LogicDesigner.Model.Connect;
using DC = System.Windows.DependencyProperty;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    /// <summary>
    /// Interaction logic for ConnectionSinkControl.xaml
    /// </summary>
    public partial class ConnectionSinkControl : UserControl
    {
        RssConnection _ParentConnection;
        /// <summary>
        /// ValueProperty feeds the combo box, check box, slider and first numeric input;
        /// ValueProperty2 feeds only valueInput2 and may be null, in which case that second value
        /// is neither loaded nor written.
        /// </summary>
        DC _ValueProperty, _ValueProperty2;
        string _DisplayName;
        /// <summary>
        /// True only while SetCurrentValues is pushing connection values into the controls; every
        /// SetConnectionValue overload does nothing while it is set, so change handlers raised by
        /// those assignments do not write back into the connections.
        /// </summary>
        bool _Inherited;

        /// <summary>
        /// 構造函數
        /// </summary>
        public ConnectionSinkControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 父連接
        /// </summary>
        public RssConnection ParentConnection { get { return _ParentConnection; } set { _ParentConnection = value; } }
        /// <summary>
        /// 值獲取/設置,先設置它
        /// </summary>
        public DC ValueProperty { get { return _ValueProperty; } set { _ValueProperty = value; } }
        /// <summary>
        /// 值獲取/設置,先設置它
        /// </summary>
        public DC ValueProperty2 { get { return _ValueProperty2; } set { _ValueProperty2 = value; } }
        /// <summary>
        /// 顯示值名稱
        /// </summary>
        public string DisplayName { get { return _DisplayName; } set { _DisplayName = value; } }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="v1">變量1</param>
        /// <param name="v2">變量2</param>
        /// <param name="connection">連線</param>
        /// <param name="dp1">依賴屬性1</param>
        internal void Configure(Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v1, Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v2,
            RssConnection connection, DC dp1)
        {
            // Passes a null second property, so SetCurrentValues skips valueInput2 and
            // valueInput2_ValueChanged writes nothing.
            Configure(v1, v2, connection, dp1, null, string.Empty);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="v1">變量1</param>
        /// <param name="v2">變量2</param>
        /// <param name="connection">連線</param>
        /// <param name="dp1">依賴屬性1</param>
        /// <param name="displayName">顯示名稱</param>
        internal void Configure(Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v1, Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v2,
            RssConnection connection, DC dp1, string displayName)
        {
            Configure(v1, v2, connection, dp1, null, displayName);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="v1">變量1</param>
        /// <param name="v2">變量2</param>
        /// <param name="connection">連線</param>
        /// <param name="dp1">依賴屬性1</param>
        /// <param name="dp2">依賴屬性2</param>
        internal void Configure(Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v1, Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v2,
            RssConnection connection, DC dp1, DC dp2)
        {
            Configure(v1, v2, connection, dp1, dp2, string.Empty);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="v1">變量1</param>
        /// <param name="v2">變量2</param>
        /// <param name="connection">連線</param>
        /// <param name="dp1">依賴屬性1</param>
        /// <param name="dp2">依賴屬性2</param>
        /// <param name="displayName">顯示名稱</param>
        internal void Configure(Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v1, Lorralor.Assemble.Model.Connect.PortConnectorValueTypes v2,
            RssConnection connection, DC dp1, DC dp2, string displayName)
        {
            //初始化了每個值
            this.ParentConnection = connection;
            // These must be assigned before SetCurrentValues, which reads all of them;
            // ParentConnection must be non-null, because SetCurrentValues reads its Sink and
            // stored values without a check.
            ValueProperty = dp1;
            ValueProperty2 = dp2;
            DisplayName = displayName;
            this.SetCurrentValues();
            // Values are loaded first and unused panels are then removed from mainPanel. Any v1
            // other than BOOLEAN or INT removes nothing and leaves every panel in place.
            switch (v1)
            {
                case Lorralor.Assemble.Model.Connect.PortConnectorValueTypes.BOOLEAN:
                    // A boolean source never uses the numeric input, slider or slider-input
                    // panels.
                    mainPanel.Children.Remove(valueInputPanel); mainPanel.Children.Remove(sliderPanel);
                    mainPanel.Children.Remove(sliderInputPanel);
                    switch (v2)
                    {
                        case Lorralor.Assemble.Model.Connect.PortConnectorValueTypes.BOOLEAN:
                            // Boolean to boolean keeps minRangePanel, so the value is picked from
                            // the two-entry true/false combo box.
                            mainPanel.Children.Remove(checkPanel); 
                            break;
                        case Lorralor.Assemble.Model.Connect.PortConnectorValueTypes.INT:
                            // Boolean to int keeps checkPanel instead, so the value is set with
                            // the check box.
                            mainPanel.Children.Remove(minRangePanel);
                            break;
                    }
                    break;
                case Lorralor.Assemble.Model.Connect.PortConnectorValueTypes.INT://如果source為int型,則移除 bool
                    // An int source always drops the combo box, check box and slider panels,
                    // leaving one of the two numeric-input panels.
                    mainPanel.Children.Remove(minRangePanel); mainPanel.Children.Remove(checkPanel);
                    mainPanel.Children.Remove(sliderPanel);
                    // Int to int keeps valueInputPanel; int to any other sink type keeps
                    // sliderInputPanel.
                    if (v2 == Lorralor.Assemble.Model.Connect.PortConnectorValueTypes.INT) mainPanel.Children.Remove(sliderInputPanel);
                    else mainPanel.Children.Remove(valueInputPanel);
                    break;
            }
        }
        /// <summary>
        /// 設置值
        /// </summary>
        public void SetCurrentValues()
        {
            // Raised for the whole load and cleared at the end, so every control assignment below
            // happens with writes suppressed.
            _Inherited = true;
            object v;
            List<KeyValuePair<double, string>> floatList = new List<KeyValuePair<double, string>>();
            // The combo box has two entries keyed by the sink port's Max and Min, shown with the
            // resource texts for true and false. With Min 0 and Max 1, a stored 1 selects the
            // "true" entry.
            floatList.Add(new KeyValuePair<double, string>(ParentConnection.Sink.PortConnector.Max,
                Globals.GetResourceViewModelValue("VLResources.EN-US", "PortConnectorTrue")));
            floatList.Add(new KeyValuePair<double, string>(ParentConnection.Sink.PortConnector.Min,
                Globals.GetResourceViewModelValue("VLResources.EN-US", "PortConnectorFalse")));
            this.rangeComboBox.ItemsSource = floatList;
            rangeComboBox.DisplayMemberPath = "Value";
            rangeComboBox.SelectedValuePath = "Key";
            DoubleN dn;
            // The second value is cast straight to DoubleN, so ValueProperty2 must hold a DoubleN
            // on the connection's values.
            if (ValueProperty2 != null)//是否為2值
            {
                DoubleN dn2 = (DoubleN)ParentConnection.RssConnectionValues.GetValue(ValueProperty2);
                if (dn2.HasValue) valueInput2.Value = dn2.Value;
                else valueInput2.Value = null;
            }
            if (ValueProperty != null)
            {
                dn = null;
                v = ParentConnection.RssConnectionValues.GetValue(ValueProperty);
                if (v is DoubleN) dn = (DoubleN)v;
                else if (v is bool)//當連線是bool類型時
                {
                    dn = (bool)v ? ParentConnection.Sink.PortConnector.Max : ParentConnection.Sink.PortConnector.Min;
                }
                else dn = (double)Convert.ToDouble(v);
                // Ranges for every numeric control, valueInput2 included, are set only here, so
                // they are applied only when ValueProperty is non-null.
                if (dn.HasValue)
                {
                    valueInput.Value = dn.Value; valueInput.MinValue = ParentConnection.Sink.PortConnector.Min; valueInput.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    valueInput2.MinValue = ParentConnection.Sink.PortConnector.Min; valueInput2.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    sliderInput.Value = valueInput.Value; sliderInput.MinValue = ParentConnection.Sink.PortConnector.Min; sliderInput.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    valueSlider.Value = dn.Value; valueSlider.MinValue = ParentConnection.Sink.PortConnector.Min; valueSlider.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    // The check box is ticked for any value other than Min, so with Min 0 and Max
                    // 1 a value of 0.5 still shows as checked, while the combo box finds no
                    // matching key.
                    rangeComboBox.SelectedValue = dn.Value; boolCheckBox.IsChecked = !(dn.Value == ParentConnection.Sink.PortConnector.Min);
                    boolCheckBox.Content = DisplayName; this.checkLabel.Content = DisplayName;
                }
                else
                {
                    // With no stored value, the numeric inputs are cleared, the slider rests at 0,
                    // the combo box has no selection and the check box is unchecked.
                    valueInput.Value = null; valueInput.MinValue = ParentConnection.Sink.PortConnector.Min; valueInput.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    valueInput2.MinValue = ParentConnection.Sink.PortConnector.Min; valueInput2.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    sliderInput.Value = null; sliderInput.MinValue = ParentConnection.Sink.PortConnector.Min; sliderInput.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    valueSlider.Value = 0; valueSlider.MinValue = ParentConnection.Sink.PortConnector.Min; valueSlider.MaxValue = ParentConnection.Sink.PortConnector.Max;
                    rangeComboBox.SelectedIndex = -1; boolCheckBox.IsChecked = false;
                    boolCheckBox.Content = DisplayName; this.checkLabel.Content = DisplayName;
                }
            }
            // Cleared only after all assignments; if an exception leaves it set, later edits from
            // this control are not written.
            _Inherited = false;
        }
        /// <summary>
        /// 將值賦值到鏈路中
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="dp">依賴屬性</param>
        private void SetConnectionValue(string value, DC dp)
        {
            //當值發生改變時調用該方法將值賦值到鏈路中 
            if (dp != null && !_Inherited)
            {
                // A non-null list means the edit is applied to every connection in it that passes
                // the type filter; otherwise only ParentConnection changes. The text is parsed
                // with DoubleN.Parse once per connection written.
                List<RssConnection> cs = LogicDesignerViewModel.ChangeAllList<RssConnection>();
                if(cs != null)
                    foreach (RssConnection conn in cs.Where(CheckRssConnectVisibilityA))
                        conn.RssConnectionValues.SetValue(dp, DoubleN.Parse(value));
                else
                    ParentConnection.RssConnectionValues.SetValue(dp, DoubleN.Parse(value));
            }
        }
        /// <summary>
        /// Stores the double as given, with no range clamping against the port's Min and Max.
        /// </summary>
        private void SetConnectionValue(double value, DC dp)
        {
            if (dp != null && !_Inherited)
            {
                List<RssConnection> cs = LogicDesignerViewModel.ChangeAllList<RssConnection>();
                if (cs != null)
                    foreach (RssConnection conn in cs.Where(CheckRssConnectVisibilityB))
                        conn.RssConnectionValues.SetValue(dp, value);
                else
                    ParentConnection.RssConnectionValues.SetValue(dp, value);
            }
        }
        /// <summary>
        /// Converts before storing: null becomes an empty DoubleN, a boxed double is wrapped
        /// directly, and any other object is parsed from its ToString text.
        /// </summary>
        private void SetConnectionValue(object value, DC dp)
        {
            if (dp != null && !_Inherited)
            {
                List<RssConnection> cs = LogicDesignerViewModel.ChangeAllList<RssConnection>();
                if (cs != null)
                    foreach (RssConnection conn in cs.Where(CheckRssConnectVisibilityC))
                        conn.RssConnectionValues.SetValue(dp, value == null ? new DoubleN(null) : ((value is double) ? new DoubleN((double)value) : DoubleN.Parse(value.ToString())));
                else
                    ParentConnection.RssConnectionValues.SetValue(dp, value == null ? new DoubleN(null) : ((value is double) ? new DoubleN((double)value) : DoubleN.Parse(value.ToString())));
            }
        }
        /// <summary>
        /// Stores a raw bool, for properties whose PropertyType is bool.
        /// </summary>
        private void SetConnectionValue(bool value, DC dp)
        {
            if (dp != null && !_Inherited)
            {
                List<RssConnection> cs = LogicDesignerViewModel.ChangeAllList<RssConnection>();
                if (cs != null)
                    foreach (RssConnection conn in cs.Where(CheckRssConnectVisibilityD))
                        conn.RssConnectionValues.SetValue(dp, value);
                else
                    ParentConnection.RssConnectionValues.SetValue(dp, value);
            }
        }
        /// <summary>
        /// 下拉菜單選擇發現變化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rangeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box key is converted according to the property's declared type: a DoubleN
            // property takes the key through the object overload, a bool property takes true only
            // when the key equals Max, and any other type throws InvalidCastException.
            if (ValueProperty.PropertyType == typeof(DoubleN))
            {
                SetConnectionValue(rangeComboBox.SelectedValue, ValueProperty);
            }
            else if (ValueProperty.PropertyType == typeof(bool))
            {
                // No selection, such as SelectedIndex -1 after SetCurrentValues finds no value, is
                // written as false.
                if (rangeComboBox.SelectedValue == null)
                {
                    SetConnectionValue((bool)false, ValueProperty);
                }
                else
                {
                    // With Min 0 and Max 1, choosing the Min entry gives 0 == 1, so false is
                    // written.
                    SetConnectionValue((double)rangeComboBox.SelectedValue == ParentConnection.Sink.PortConnector.Max, ValueProperty);
                }
            }
            else throw new InvalidCastException("DC不知道如何轉換:" + ValueProperty.PropertyType.Name);
        }
        private void boolCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetConnectionValue((bool)true, ValueProperty);
            // After writing, a ConnectionSourceRangeNumberControl two levels up, if present,
            // reloads its own controls so they reflect the new value; this assumes Parent is a
            // FrameworkElement.
            if (((FrameworkElement)this.Parent).Parent is ConnectionSourceRangeNumberControl)
            {
                ((ConnectionSourceRangeNumberControl)((FrameworkElement)this.Parent).Parent).SetCurrentValues();
            }
        }

        private void boolCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetConnectionValue((bool)false, ValueProperty);
            // Same refresh as in the checked handler, after writing false.
            if (((FrameworkElement)this.Parent).Parent is ConnectionSourceRangeNumberControl)
            {
                ((ConnectionSourceRangeNumberControl)((FrameworkElement)this.Parent).Parent).SetCurrentValues();
            }
        }
        private void valueSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The slider value goes through its string form and DoubleN.Parse rather than being
            // passed as a number.
            SetConnectionValue(valueSlider.Value.ToString(), ValueProperty);
        }
        private void sliderInput_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The overload used depends on the declared type of sliderInput.Value.
            SetConnectionValue(sliderInput.Value, ValueProperty);
        }
        private void valueInput_ValueChanged(object sender, RoutedEventArgs e)
        {
            SetConnectionValue(valueInput.Value, ValueProperty);
        }
        private void valueInput2_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The only handler that writes ValueProperty2; when that property is null the call
            // does nothing.
            SetConnectionValue(valueInput2.Value, ValueProperty2);
        }
        /// <summary>
        /// All four filters apply the same test: a connection is kept only when both its sink and
        /// its source value types equal those of ParentConnection.
        /// </summary>
        private bool CheckRssConnectVisibilityA(RssConnection conn)
        {
            return conn.Sink.PortConnector.ValueType == ParentConnection.Sink.PortConnector.ValueType &&
                conn.Source.PortConnector.ValueType == ParentConnection.Source.PortConnector.ValueType;
        }
        private bool CheckRssConnectVisibilityB(RssConnection conn)
        {
            return conn.Sink.PortConnector.ValueType == ParentConnection.Sink.PortConnector.ValueType &&
                conn.Source.PortConnector.ValueType == ParentConnection.Source.PortConnector.ValueType;
        }
        private bool CheckRssConnectVisibilityC(RssConnection conn)
        {
            return conn.Sink.PortConnector.ValueType == ParentConnection.Sink.PortConnector.ValueType &&
                conn.Source.PortConnector.ValueType == ParentConnection.Source.PortConnector.ValueType;
        }
        private bool CheckRssConnectVisibilityD(RssConnection conn)
        {
            return conn.Sink.PortConnector.ValueType == ParentConnection.Sink.PortConnector.ValueType &&
                conn.Source.PortConnector.ValueType == ParentConnection.Source.PortConnector.ValueType;
        }
    }
}
