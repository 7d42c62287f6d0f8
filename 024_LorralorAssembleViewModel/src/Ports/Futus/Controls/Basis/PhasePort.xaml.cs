/*
 * Code-behind for a phase port control that edits the output value with a slider and sets a
 * combination mode: Normal, or Kombi with a chosen master address. When PortMfc.CanChangeKombiMode
 * is false, the Kombi controls are disabled and never filled. Otherwise they are loaded from the
 * port's modes and its list of Kombi-capable ports. Pin-value events move the slider through the
 * dispatcher, and the active and Kombi-mode events refresh the master list. The write buttons push
 * either the mode, through SetPortKombiMode, or the slider value, through SetPortValue.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Common;
using Timer = System.Timers.Timer;

#endregion

namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Basis
{
    /// <summary>
    /// Логика взаимодействия для PhasePort.xaml
    /// </summary>
    public partial class PhasePort : FutusPortControl
    {
        #region Конструкторы

        public PhasePort(Futus.PhasePort port)
            : base(port)
        {
            InitializeComponent();

            Futus.PhasePort tr = port;
            // In the false case the combos get no ItemsSource, so their selections stay empty.
            if (tr.PortMfc.CanChangeKombiMode == false)
            {
                cmb_kombiMaster.IsEnabled = false;
                cmb_noKombi.IsEnabled = false;
                btn_noKombiWrite.IsEnabled = false;
            }
            else
            {
                cmb_kombiMaster.ItemsSource = tr.GetKombiModePorts();
                cmb_noKombi.ItemsSource = tr.PortModes;
                // The mode is stored as a byte so it matches the byte unboxing in
                // btn_noKombi_write_Clicked.
                cmb_noKombi.SelectedValue = ((byte) tr.CurrentPortMode);
                cmb_kombiMaster.SelectedValue = tr.CurrentKombiMAddress;
            }

            cmb_mode.ItemsSource = CurrentPort.DesignerTypes;
            cmb_mode.SelectedValue = CurrentPort.PortMfc.ConfigType;

            // The bounds are set before the initial value so that value is placed within the
            // port's range.
            slider_value.MaxValue = CurrentPort.Current.Max;
            slider_value.MinValue = CurrentPort.Current.Min;

            // When there is no reading, the slider keeps its default value.
            if (CurrentPort.Current.PinValue.HasValue)
                slider_value.Value = CurrentPort.Current.PinValue.Value;

            port.PortMfc.CurrentPortModeChanged += port_OnActiveKombiMode_Changed;
            port.ActiveChanged += port_OnActiveChanged;
            port.Current.PinValueChanged += port_OnMfcValueChanged;
        }

        #endregion

        #region Споры

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// обработчик любого события от микроконтроллера
        /// </summary>
        /// <param name="sender"></param>
        private void port_OnMfcValueChanged(object sender)
        {
            this.Dispatcher.BeginInvoke(new Action(UpdateValue));
        }

        private void port_OnActiveChanged(object sender)
        {
            // After an activity change the master list is rebuilt and both selections are taken
            // again from the port.
            var port = (Futus.PhasePort) CurrentPort;
            cmb_kombiMaster.ItemsSource = port.GetKombiModePorts();
            cmb_noKombi.SelectedValue = ((byte) port.CurrentPortMode);
            cmb_kombiMaster.SelectedValue = port.CurrentKombiMAddress;
        }

        private void port_OnActiveKombiMode_Changed(object sender)
        {
            var port = (Futus.PhasePort) CurrentPort;
            // Only the master list is rebuilt here; the selection is not restored afterwards.
            cmb_kombiMaster.ItemsSource = port.GetKombiModePorts();
        }

        #endregion

        #region Споры

        #endregion

        #region Обработчики событий

        private void kombiMaster_changed(object sender, SelectionChangedEventArgs e)
        {
        }

        private void noKombi_changed(object sender, SelectionChangedEventArgs e)
        {
            // Guards against this handler running before cmb_kombiMaster has been assigned.
            if (cmb_kombiMaster != null)
            {
                // A null or non-matching item falls back to the default pair with key 0, so the
                // master combo is disabled; only key 1 enables it.
                if (( cmb_noKombi.SelectedItem as KeyValuePair<byte, string>? ?? default(KeyValuePair<byte, string>)).Key == (byte) 1)
                {
                    cmb_kombiMaster.IsEnabled = true;
                    return;
                }

                cmb_kombiMaster.IsEnabled = false;
                // Index -1 clears the master choice so a stale address is not shown while Normal
                // is selected.
                cmb_kombiMaster.SelectedIndex = -1;
            }
        }

        private void btn_noKombi_write_Clicked(object sender, RoutedEventArgs e)
        {
            var port = (Futus.PhasePort) CurrentPort;

            // Mode 1 requires a master address, mode 0 switches to Normal, and any other value
            // changes nothing.
            if ((byte) cmb_noKombi.SelectedValue == (byte) 1)
            {
                if (cmb_kombiMaster.SelectedValue == null)
                {
                    MessageBox.Show(Globals.GetResourceViewModelValue("VLPLEASECHOOSE"),
                        Globals.GetResourceValue("VLERROR"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                port.CurrentPortMode = KombiPortModes.Kombi;
                // The unbox requires the master combo's SelectedValue to be a boxed ushort.
                port.CurrentKombiMAddress = (ushort) cmb_kombiMaster.SelectedValue;
                port.PortMfc.SetPortKombiMode();
                return;
            }

            if ((byte) cmb_noKombi.SelectedValue == (byte) 0)
            {
                port.CurrentPortMode = KombiPortModes.Normal;
                port.PortMfc.SetPortKombiMode();
                return;
            }
        }

        private void write_io_Clicked(object sender, RoutedEventArgs e)
        {
            // An empty slider writes nothing.
            if (slider_value.Value != null)
            {
                CurrentPort.Current.Value = slider_value.Value.Value;
                CurrentPort.SetPortValue();
            }
        }

        private void UpdateValue()
        {
            // A null pin value leaves the slider where it is instead of clearing it.
            if (CurrentPort.Current.PinValue.HasValue)
                slider_value.Value = CurrentPort.Current.PinValue.Value;
        }

        #endregion

        private void mode_changed(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_mode.SelectedValue != null)
            {
                // This is the same path as the other Futus controls: store the byte ConfigType,
                // then call SetPortConfig.
                CurrentPort.PortMfc.ConfigType = (byte)cmb_mode.SelectedValue;
                CurrentPort.PortMfc.SetPortConfig();
            }
        }
    }
}
