/*
 * Code-behind for the WPF control of an analog Futus port, with a mode combo, a numeric input that
 * shows the pin value, and read and write buttons whose state and labels depend on the
 * AnalogPortType. The constructor fills the controls from the port and then subscribes to type and
 * pin-value changes. Pin-value events are queued to the dispatcher, while type-change events
 * update the controls on the raising thread. Changing the combo stores ConfigType and calls
 * SetPortConfig, and Read calls GetPortValue. Write checks output values against Min and Max
 * before calling SetPortValue; in pulse-input mode it instead sends configuration 37 over RS485
 * when that port type is present, then resets the values.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Common;
using DoubleN = Lorralor.Assemble.Model.Common.DoubleN;

#endregion

namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Basis
{
    /// <summary>
    /// Interaction logic for AnalogPort.xaml
    /// </summary>
    public partial class AnalogPort : FutusPortControl
    {
        #region 생성자

        public AnalogPort(BasicPortBase port)
            : base(port)
        {
            InitializeComponent();
            // ItemsSource is assigned before SelectedValue so the combo can find the entry that
            // matches the stored ConfigType byte.
            cmb_mode.ItemsSource = CurrentPort.DesignerTypes;
            cmb_mode.SelectedValue = CurrentPort.PortMfc.ConfigType;
            // Both refreshes run once before the handlers are attached, so the control shows the
            // current state even if no event ever fires.
            Port_OnPinValueChanged();
            Port_OnCurrentTypeChanged();
            //подписываемся на события
            CurrentPort.CurrentTypeChanged += port_OnCurrentTypeChanged;
            CurrentPort.Current.PinValueChanged += Port_OnPinValueChanged;
        }

        #endregion

        #region Вспомогательные методы

        private void Port_OnPinValueChanged()
        {
            // PinValue is nullable and carries a NullReason, so a missing reading clears the input
            // and shows the reason as watermark text instead of a number.
            if (CurrentPort.Current.PinValue.HasValue)
                double_input.Value = CurrentPort.Current.PinValue.Value;
            else
            {
                double_input.Value = null;
                double_input.WatermarkText = CurrentPort.Current.PinValue.NullReason.ToString();
            }

            // The total is refreshed only in Eingang_Impuls mode; the cast requires CurrentPort to
            // be the model's Futus.AnalogPort.
            if (CurrentPort.PortMfc.ConfigType == (byte) AnalogPortType.Eingang_Impuls)
                txt_totalValue.Text = ((Futus.AnalogPort) CurrentPort).DisplayTotalValue;
        }

        private void Port_OnPinValueChanged(object e)
        {
            // BeginInvoke queues the refresh on the control's dispatcher without blocking the
            // caller, so the WPF controls are touched only from that thread.
            Dispatcher.BeginInvoke(new Action(Port_OnPinValueChanged));
        }

        /// <summary>
        /// обновляет допустимые значения для инпута
        /// </summary>
        /// <param name="e"></param>
        private void port_OnCurrentTypeChanged(object e)
        {
            Port_OnCurrentTypeChanged();
        }

        private void Port_OnCurrentTypeChanged()
        {
            // The bounds are reset on every type change because each mode can have its own range,
            // even for modes that the switch leaves read-only.
            double_input.MinValue = CurrentPort.Current.Min;
            double_input.MaxValue = CurrentPort.Current.Max;

            // Inputs are read-only with writing disabled, outputs are editable and writable, and
            // pulse input relabels the write button as a total reset. The default case disables
            // both buttons but keeps the previous label and column width.
            switch ((AnalogPortType) CurrentPort.PortMfc.ConfigType)
            {
                case AnalogPortType.Eingang_010V:
                case AnalogPortType.Eingang_420MA:
                case AnalogPortType.Eingang_PWM:
                    double_input.IsReadOnly = true;
                    btn_readIo.IsEnabled = true;
                    btn_writeIo.IsEnabled = false;
                    btn_writeIo.Content = Globals.GetResourceValue("VLWRITEIO33223");
                    // A width of zero collapses col1 for every mode except pulse input.
                    col1.Width = new GridLength(0);


                    break;
                case AnalogPortType.Ausgang_010V:
                case AnalogPortType.Ausgang_420MA:
                case AnalogPortType.Ausgang_PWM:
                    double_input.IsReadOnly = false;
                    btn_readIo.IsEnabled = true;
                    btn_writeIo.IsEnabled = true;

                    btn_writeIo.Content = Globals.GetResourceValue("VLWRITEIO33223");
                    col1.Width = new GridLength(0);
                    break;
                case AnalogPortType.Eingang_Stroemung:
                    double_input.IsReadOnly = true;
                    btn_readIo.IsEnabled = true;
                    btn_writeIo.IsEnabled = false;
                    btn_writeIo.Content = Globals.GetResourceValue("VLWRITEIO33223");
                    col1.Width = new GridLength(0);
                    break;
                case AnalogPortType.Eingang_Impuls:
                    double_input.IsReadOnly = true;
                    btn_readIo.IsEnabled = true;
                    btn_writeIo.IsEnabled = true;
                    btn_writeIo.Content = Globals.GetResourceValue("VLRESETTOTALVALUE33224");
                    // Only pulse input widens col1, to 100.
                    col1.Width = new GridLength(100);
                    break;
                default:
                    double_input.IsReadOnly = true;
                    btn_readIo.IsEnabled = false;
                    btn_writeIo.IsEnabled = false;
                    break;
            }
        }

        #endregion

        #region Implementation of IDigitalPortControl

        #endregion


        #region Обработчики событий

        private void mode_changed(object e, SelectionChangedEventArgs i)
        {
            if (cmb_mode.SelectedValue != null)
            {
                // The unbox requires SelectedValue to be a boxed byte; any other boxed type throws
                // InvalidCastException.
                CurrentPort.PortMfc.ConfigType = (byte) cmb_mode.SelectedValue;
                CurrentPort.PortMfc.SetPortConfig();
            }
        }

        private void read_io_Clicked(object e, RoutedEventArgs i)
        {
            var type = (AnalogPortType) CurrentPort.PortMfc.ConfigType;
            // Every listed mode reads the value; None and unknown modes do nothing.
            switch (type)
            {
                case AnalogPortType.Eingang_010V:
                case AnalogPortType.Eingang_420MA:
                case AnalogPortType.Eingang_PWM:
                case AnalogPortType.Eingang_Stroemung:
                case AnalogPortType.Eingang_Impuls:
                case AnalogPortType.Ausgang_010V:
                case AnalogPortType.Ausgang_420MA:
                case AnalogPortType.Ausgang_PWM:
                {
                    CurrentPort.GetPortValue();
                    break;
                }
            }
        }

        private void write_io_Clicked(object e, RoutedEventArgs i)
        {
            var type = (AnalogPortType) CurrentPort.PortMfc.ConfigType;
            switch (type)
            {
                case AnalogPortType.Ausgang_010V:
                case AnalogPortType.Ausgang_420MA:
                case AnalogPortType.Ausgang_PWM:
                {
                    // An empty input gets the same range message as an out-of-range one, formatted
                    // with the current Min and Max.
                    if (double_input.Value == null)
                    {
                        MessageBox.Show(
                            string.Format(Globals.GetResourceValue("VLTHEINPUTHAS"), CurrentPort.Current.Min,
                                CurrentPort.Current.Max), Globals.GetResourceValue("VLERROR"), MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        return;
                    }

                    // Both bounds are inclusive: with Min 0 and Max 10, a value of 10 is written
                    // and 10.5 is rejected.
                    if (double_input.Value > CurrentPort.Current.Max || double_input.Value < CurrentPort.Current.Min)
                    {
                        MessageBox.Show(
                            string.Format(Globals.GetResourceValue("VLTHEINPUTHAS"), CurrentPort.Current.Min,
                                CurrentPort.Current.Max), Globals.GetResourceValue("VLERROR"), MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        return;
                    }

                    // The value is stored on Current before SetPortValue is called, so the call
                    // works with the checked number.
                    CurrentPort.Current.Value = double_input.Value.Value;
                    CurrentPort.SetPortValue();
                    break;
                }

                case AnalogPortType.Eingang_Impuls:
                {
                    // The as-cast yields null for any other com port type, so the configuration is
                    // skipped but ResetValues still runs.
                    var mod = CurrentPort.Modul.ModulMfc.ComPort as
                        Model.Communication.Torvonix.FutusRS485ComPort;

                    if (mod != null)
                        Model.Communication.Torvonix.PortIO.SetConfiguration(mod.Rs485Instance,
                            CurrentPort.PortMfc, 37);
                    CurrentPort.PortMfc.ResetValues(true);
                    break;
                }
            }
        }

        #endregion
    }
}
