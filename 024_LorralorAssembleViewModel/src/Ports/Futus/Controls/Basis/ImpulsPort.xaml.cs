/*
 * Code-behind for a pulse port control that shows the pin value as text and, in
 * TemperaturePortType.Impuls mode, also shows a total value and counter controls. In that mode the
 * read button toggles _isReset, which starts or stops a 5-second timer that polls GetPortValue on
 * the dispatcher thread and flips the button label. In any other mode the read button reads the
 * value once. When the port becomes inactive, the timer is stopped and the flag is cleared. Write
 * in Impuls mode sends configuration 37 over RS485 when available and then resets the values.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Common;
using Timer = System.Timers.Timer;

#endregion

namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Basis
{
    /// <summary>
    /// Interaction logic for ImpulsPort.xaml
    /// </summary>
    public partial class ImpulsPort : FutusPortControl
    {
        #region свойства

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread every 5000 ms, which is why
        /// tmr_Elapsed has to marshal to the dispatcher.
        /// </summary>
        private readonly Timer tmr = new Timer(5000);

        #endregion

        #region делегаты

        /// <summary>
        /// Matches the bool-returning signature of GetPortValue so the method can be passed to
        /// Dispatcher.Invoke as a typed delegate.
        /// </summary>
        public delegate bool GetCurrentValueDelegate();

        #endregion

        #region Поля

        /// <summary>
        /// True while the polling timer runs; the read button toggles it and deactivating the port
        /// clears it.
        /// </summary>
        private bool _isReset;

        #endregion

        #region Конструкторы

        public ImpulsPort(BasicPortBase port)
            : base(port)
        {
            InitializeComponent();
            cmb_mode.ItemsSource = CurrentPort.DesignerTypes;
            cmb_mode.SelectedValue = CurrentPort.PortMfc.ConfigType;

            // The first fill runs before the handlers are attached so the text is current from the
            // start.
            Port_OnPinValueChanged();

            CurrentPort.Current.PinValueChanged += OnPinValueChanged;
            CurrentPort.ActiveChanged += port_OnActiveChanged;
            CurrentPort.CurrentTypeChanged += port_OnCurrentTypeChanged;
            tmr.Elapsed += tmr_Elapsed;

            SetWriteIoContent();
            port_OnCurrentTypeChanged();
        }

        #endregion

        #region Перегрузки

        #endregion

        #region Вспомогательные методы

        private void port_OnCurrentTypeChanged(object e)
        {
            // The button label is set before the visibility so both match the new ConfigType.
            SetWriteIoContent();
            port_OnCurrentTypeChanged();
        }

        private void port_OnCurrentTypeChanged()
        {
            // Hidden rather than Collapsed keeps the space for these elements in the layout, so
            // switching modes does not shift the rest of the control.
            if (CurrentPort.PortMfc.ConfigType == (byte) TemperaturePortType.Impuls)
            {
                txt_totalValue.Visibility = Visibility.Visible;
                label1.Visibility = Visibility.Visible;
                label5.Content = Globals.GetResourceViewModelValue("VLPORTINPUTCURRENT");
                btn_resetCounter.Visibility = Visibility.Visible;
            }
            else
            {
                txt_totalValue.Visibility = Visibility.Hidden;
                label1.Visibility = Visibility.Hidden;
                label5.Content = Globals.GetResourceViewModelValue("VLPORTINPUT");
                btn_resetCounter.Visibility = Visibility.Hidden;
            }
        }

        private void port_OnActiveChanged(object e)
        {
            // Only a port that becomes inactive is handled; reactivation does not restart polling.
            if (CurrentPort.IsActive == false)
            {
                _isReset = false;
                tmr.Stop();
                tmr.Close();
                SetWriteIoContent();
            }
        }

        private void tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // CheckAccess is true on the dispatcher thread. Otherwise Invoke blocks the timer
            // thread until GetPortValue finishes, and its bool result is discarded.
            if (Dispatcher.CheckAccess())
                CurrentPort.GetPortValue();
            else
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new GetCurrentValueDelegate(CurrentPort.GetPortValue));
        }

        private void OnPinValueChanged(object e)
        {
            // The update is queued because the pin event may not come on the UI thread and the
            // handler writes to WPF text boxes.
            Dispatcher.BeginInvoke(new Action(Port_OnPinValueChanged));
        }

        private void Port_OnPinValueChanged()
        {
            txt_value.Text = CurrentPort.PinValueString;

            if (CurrentPort.PortMfc.ConfigType == (byte) TemperaturePortType.Impuls)
                txt_totalValue.Text = ((Futus.ImpulsPort) CurrentPort).DisplayTotalValue;
        }

        #endregion

        #region Обработчики событий

        private void mode_changed(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_mode.SelectedValue != null)
            {
                CurrentPort.PortMfc.ConfigType = (byte) cmb_mode.SelectedValue;
                CurrentPort.PortMfc.SetPortConfig();
            }
        }

        private void read_io_Clicked(object sender, RoutedEventArgs e)
        {
            if (CurrentPort.PortMfc.ConfigType == (byte) TemperaturePortType.Impuls)
            {
                // The first click sets the flag and starts polling, so the label shows
                // VLSTOPCOUNTER. The second click stops polling and restores VLRESETCOUNTER.
                _isReset = !_isReset;

                if (_isReset)
                    tmr.Start();
                else
                    tmr.Stop();

                SetWriteIoContent();
                return;
            }
            // Outside Impuls mode the value is read once and copied straight into the text box,
            // without waiting for the pin event.
            CurrentPort.GetPortValue();
            txt_value.Text = CurrentPort.PinValueString;
        }

        private void write_io_Clicked(object sender, RoutedEventArgs e)
        {
            if (CurrentPort.PortMfc.ConfigType == (byte) TemperaturePortType.Impuls)
            {
                // For non-RS485 com ports the cast gives null, so only the local ResetValues runs.
                var mod = CurrentPort.Modul.ModulMfc.ComPort as
                    Model.Communication.Torvonix.FutusRS485ComPort;

                if (mod != null)
                    Model.Communication.Torvonix.PortIO.SetConfiguration(mod.Rs485Instance, CurrentPort.PortMfc,
                        37);

                CurrentPort.PortMfc.ResetValues(true);
            }
        }

        private void SetWriteIoContent()
        {
            if (CurrentPort.PortMfc.ConfigType == (byte) TemperaturePortType.Impuls)
            {
                // The label follows _isReset, so SetWriteIoContent must run after each change to
                // the flag.
                if (_isReset)
                    btn_readIo.Content = Globals.GetResourceViewModelValue("VLSTOPCOUNTER");
                else
                    btn_readIo.Content = Globals.GetResourceViewModelValue("VLRESETCOUNTER");
            }
            else
                btn_readIo.Content = Globals.GetResourceViewModelValue("VLREADIO33223");
        }

        #endregion
    }
}
