/*
 * Lets the user view and change the settings of two PID controller channels on a module reached
 * over a Futus RS485 port, and the control acts as its own binding source. The constructor fills
 * both channels with defaults, then LoadCurrentConfig reads the mode, P, I, D and the other
 * parameters from the device, overwrites those defaults and sets the button captions. Each
 * channel's button toggles its deactivated flag and either writes every parameter and starts the
 * controller, or only stops it. The 0–10 V flag and the sign of P are not sent as separate values;
 * they travel together in one amplitude code, which the load path decodes back.
 */
using DevComponents.WpfEditors;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Dialogues;

namespace Lorralor.Assemble.ViewModel.Modules.Futus.Controls
{
    /// <summary>
    /// Interaction logic for PidModulExtraSettings
    /// </summary>
    public partial class PidModulExtraSettings : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Modul, set once in the constructor; every device call uses its ComPort
        /// and Address.
        /// </summary>
        private ModulBase _modul;
        /// <summary>
        /// Builds the control for the given module. Defaults are assigned before any device read,
        /// so they stay visible when the port is not a FutusRS485ComPort or the read throws.
        /// </summary>
        public PidModulExtraSettings(ModulBase modul)
        {
            // Must run before LoadCurrentConfig, because EnableOrDisableTimer writes to the named
            // activation buttons that this call creates.
            InitializeComponent();

            Modul = modul;

            #region PID 1

            #region Adding combobox source

            // Maps each PidMode value, as a byte, to its localized label; CurrentModePid1 stores
            // the mode as the same byte.
            ModePid1 = new Dictionary<byte, string>(4);

            ModePid1.Add((byte)ModulIO.PidMode.Off, Globals.GetResourceViewModelValue("PidModeOff_Combo"));
            ModePid1.Add((byte)ModulIO.PidMode.Cold, Globals.GetResourceViewModelValue("PidModeCold_Combo"));
            ModePid1.Add((byte)ModulIO.PidMode.Hot, Globals.GetResourceViewModelValue("PidModeHot_Combo"));
            ModePid1.Add((byte)ModulIO.PidMode.External, Globals.GetResourceViewModelValue("PidModeExternal_Combo"));

            #endregion Adding combobox source

            // Runtime defaults are in the scaled-down unit: StartPid1 multiplies by 10 before
            // sending, so 25 here would go out as 250.
            PPid1 = 4;
            IPid1 = 6;
            DPid1 = 1;
            TemperaturePid1 = 50;
            CurrentModePid1 = (byte)ModulIO.PidMode.Off;
            IntervalPid1 = 5;
            RuntimePid1 = 25;
            Is010VActivePid1 = false;
            // Deactivated by default, so the button first offers activation.
            IsDeactivatedPid1 = true;

            #endregion PID 1

            #region PID 2

            #region Adding combobox source

            // Same mode table as PID 1, built as a separate dictionary instance.
            ModePid2 = new Dictionary<byte, string>(4);

            ModePid2.Add((byte)ModulIO.PidMode.Off, Globals.GetResourceViewModelValue("PidModeOff_Combo"));
            ModePid2.Add((byte)ModulIO.PidMode.Cold, Globals.GetResourceViewModelValue("PidModeCold_Combo"));
            ModePid2.Add((byte)ModulIO.PidMode.Hot, Globals.GetResourceViewModelValue("PidModeHot_Combo"));
            ModePid2.Add((byte)ModulIO.PidMode.External, Globals.GetResourceViewModelValue("PidModeExternal_Combo"));

            #endregion Adding combobox source

            PPid2 = 4;
            IPid2 = 6;
            DPid2 = 1;
            TemperaturePid2 = 50;
            CurrentModePid2 = (byte)ModulIO.PidMode.Off;
            IntervalPid2 = 5;
            RuntimePid2 = 25;
            Is010VActivePid2 = false;
            IsDeactivatedPid2 = true;

            #endregion PID 2

            // Reads the live device values over the defaults above; any exception inside is
            // swallowed, so construction still finishes.
            LoadCurrentConfig();

            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        public ModulBase Modul
        {
            get { return _modul; }
            // Private, so the module cannot be swapped after the parameters were read from it.
            private set
            {
                _modul = value;
            }
        }

        /// <summary>
        /// Reads both channels' settings from the device into the bound properties, then refreshes
        /// the button captions. Nothing is read unless the module's port is a FutusRS485ComPort.
        /// Any exception aborts the rest of the read without a message, leaving earlier properties
        /// updated and later ones at their previous values, and also skips the caption update.
        /// </summary>
        public void LoadCurrentConfig()
        {
            try
            {
                FutusRS485ComPort rs485ComPort = Modul.ModulMfc.ComPort as FutusRS485ComPort;
                if (rs485ComPort != null)
                {
                    // Reused for both channels; each out value is copied into a property before
                    // the next call overwrites it.
                    int mode, p, i, d, runtime, intervallzeit, mindestdrehzahl, temp;
                    bool freigabe;
                    byte amplitude;

                    #region Loading PID1 configuration

                    ModulIO.GetPidMode(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, out mode);
                    CurrentModePid1 = (byte)mode;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.P), out p);
                    PPid1 = p;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.I), out i);
                    IPid1 = i;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.D), out d);
                    DPid1 = d;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.Laufzeit), out runtime);
                    // The device holds runtime in tenths of the displayed unit: a raw 25 becomes
                    // 2.5, matching the ×10 in StartPid1.
                    RuntimePid1 = ((double)runtime) / 10d;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.Intervallzeit), out intervallzeit);
                    IntervalPid1 = intervallzeit;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.MindestDrehzahl), out mindestdrehzahl);
                    MindestdrehzahlPid1 = mindestdrehzahl;

                    // Must come after P is read, because the amplitude code decides whether that P
                    // is shown negated.
                    ModulIO.GetPidState(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, out freigabe, out amplitude, out temp);

                    TemperaturePid1 = temp;
                    // The enable flag from the state read becomes IsDeactivatedPid1 here, before
                    // the same variable is reused for the external enable flag below.
                    IsDeactivatedPid1 = !freigabe;

                    // Decodes the amplitude written by StartPid1: 0 = normal positive, 50 = normal
                    // with negative P, 100 = 0–10 V positive, 150 = 0–10 V with negative P.
                    // Example: a raw P of 8 with amplitude 150 gives Is010VActivePid1 = true and
                    // PPid1 = -8.
                    if (amplitude >= 100)
                    {
                        Is010VActivePid1 = true;
                        if (amplitude == 150)
                            PPid1 = -PPid1;
                    }
                    else
                    {
                        Is010VActivePid1 = false;

                        if (amplitude == 50)
                            PPid1 = -PPid1;
                    }

                    // The external enable flag is a separate read from the enable in the state.
                    ModulIO.GetPidFreigabe(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, out freigabe);
                    FreigabeExtPid1 = freigabe;

                    #endregion Loading PID1 configuration

                    #region Loading PID2 configuration

                    ModulIO.GetPidMode(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, out mode);
                    CurrentModePid2 = (byte)mode;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.P), out p);
                    PPid2 = p;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.I), out i);
                    IPid2 = i;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.D), out d);
                    DPid2 = d;

                    ModulIO.GetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.MindestDrehzahl), out mindestdrehzahl);
                    MindestdrehzahlPid2 = mindestdrehzahl;

                    ModulIO.GetPidState(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, out freigabe, out amplitude, out temp);

                    // For PID2 only the amplitude value 50 is decoded, as a negative P.
                    TemperaturePid2 = temp;
                    IsDeactivatedPid2 = !freigabe;

                    if (amplitude == 50)
                        PPid2 = -PPid2;

                    // PID2's 0–10 V flag is always cleared on load, whatever the amplitude.
                    Is010VActivePid2 = false;

                    ModulIO.GetPidFreigabe(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, out freigabe);
                    FreigabeExtPid2 = freigabe;

                    #endregion Loading PID2 configuration
                }

                // Runs even when the port was not RS485, so the captions then reflect the default
                // deactivated state.
                EnableOrDisableTimer();
            }
            catch (Exception)
            {
            }
        }

        #region PID1

        /// <summary>
        /// Toggles PID1. Activating writes all parameters and starts the controller; deactivating
        /// only sends a stop, so the device keeps its last written parameters.
        /// </summary>
        private void OnActivationDeactivationPid1ButtonClickEvent(object sender, RoutedEventArgs e)
        {
            if (IsDeactivatedPid1)
            {
                IsDeactivatedPid1 = false;
                // The caption names the action the next click will perform.
                m_ActivationDeactivation1Btn.Content = Globals.GetResourceValue("Deactivation_Button");
                StartPid1();
            }
            else
            {
                IsDeactivatedPid1 = true;
                m_ActivationDeactivation1Btn.Content = Globals.GetResourceValue("Activation_Button");
                StopPid(ModulIO.PidID.PID1);
            }
        }

        /// <summary>
        /// Sets each button's caption from its channel's deactivated flag, so the UI matches the
        /// state read from the device.
        /// </summary>
        private void EnableOrDisableTimer()
        {
            if (!IsDeactivatedPid1)
                m_ActivationDeactivation1Btn.Content = Globals.GetResourceValue("Deactivation_Button");
            else
                m_ActivationDeactivation1Btn.Content = Globals.GetResourceValue("Activation_Button");

            if (!IsDeactivatedPid2)
                m_ActivationDeactivation2Btn.Content = Globals.GetResourceValue("Deactivation_Button");
            else
                m_ActivationDeactivation2Btn.Content = Globals.GetResourceValue("Activation_Button");
        }

        /// <summary>
        /// Shared stop for both channels; it does nothing if the port is not a FutusRS485ComPort.
        /// </summary>
        private void StopPid(ModulIO.PidID pid)
        {
            FutusRS485ComPort rs485ComPort = Modul.ModulMfc.ComPort as FutusRS485ComPort;
            if (rs485ComPort != null)
            {
                ModulIO.StopPid(rs485ComPort.Rs485Instance, Modul.Address, pid);
            }
        }

        /// <summary>
        /// Writes PID1's mode, parameters and external enable to the device, then starts it with
        /// the temperature setpoint and the amplitude code. Every double is cut to int by the
        /// casts, so IPid1 = 6.7 is sent as 6.
        /// </summary>
        private void StartPid1()
        {
            FutusRS485ComPort rs485ComPort = Modul.ModulMfc.ComPort as FutusRS485ComPort;
            if (rs485ComPort != null)
            {
                // Builds the amplitude code that LoadCurrentConfig decodes. Example: PPid1 = -8
                // with 0–10 V active gives p = 8 and transformation = 100 + 50 = 150.
                int transformation = 0;
                if (Is010VActivePid1) transformation = 100;

                int p = (int)PPid1;
                // The device receives P as a magnitude only; its sign goes out as the +50 in the
                // amplitude code.
                if (p < 0)
                {
                    p = -p;
                    transformation = transformation + 50; // 150 => Negative 0 bis 10 V Ausgabe
                }
                ModulIO.SetPidMode(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (int)CurrentModePid1);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.P), p);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.I), (int)IPid1);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.D), (int)DPid1);
                // Scales runtime up by 10 for the device: 2.5 is sent as 25.
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.Laufzeit), (int)(RuntimePid1 * 10));
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.Intervallzeit), (int)IntervalPid1);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (ModulIO.PidPar.MindestDrehzahl), (int)MindestdrehzahlPid1);
                ModulIO.SetPidFreigabe(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, FreigabeExtPid1);

                // Start comes last, after every parameter and the enable flag have been written.
                ModulIO.StartPID(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID1, (int)TemperaturePid1, transformation);
            }
        }

        #endregion PID1

        #region PID2

        /// <summary>
        /// Writes PID2's mode, parameters and external enable, then starts it with the same
        /// amplitude code scheme as StartPid1: +50 when P is negative.
        /// </summary>
        private void StartPid2()
        {
            FutusRS485ComPort rs485ComPort = Modul.ModulMfc.ComPort as FutusRS485ComPort;
            if (rs485ComPort != null)
            {
                int transformation = 0;
                if (Is010VActivePid1) transformation = 100;

                // A negative PPid2 such as -4 is sent as 4, and 50 is added to the amplitude code.
                int p = (int)PPid2;
                if (p < 0)
                {
                    p = -p;
                    transformation = transformation + 50; // 150 => Negative 0 bis 10 V Ausgabe
                }
                ModulIO.SetPidMode(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (int)CurrentModePid2);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.P), p);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.I), (int)IPid2);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.D), (int)DPid2);
                // Runtime is again sent ×10.
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.Laufzeit), (int)(RuntimePid2 * 10));
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.Intervallzeit), (int)IntervalPid2);
                ModulIO.SetPidPar(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (ModulIO.PidPar.MindestDrehzahl), (int)MindestdrehzahlPid2);
                ModulIO.SetPidFreigabe(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, FreigabeExtPid2);

                // Starts PID2 with its own temperature setpoint, after all parameters have been
                // written.
                ModulIO.StartPID(rs485ComPort.Rs485Instance, Modul.Address, ModulIO.PidID.PID2, (int)TemperaturePid2, transformation);
            }
        }

        #endregion PID2

        #region Private variables
        private Dictionary<byte, string> _modePid1;
        private byte _currentModePid1;
        private double _temperaturePid1;
        private double _pPid1;
        private double _iPid1;
        private double _dPid1;
        private double _runtimePid1;
        private double _intervalPid1;
        private double _minimumPid1;
        private double _mindestdrehzahlPid1;
        private bool _freigabePid1;
        private bool _freigabePid2;
        private bool _isDeactivatedPid1;
        private bool _is010VActivePid1;

        private Dictionary<byte, string> _modePid2;
        private byte _currentModePid2;
        private double _temperaturePid2;
        private double _pPid2;
        private double _iPid2;
        private double _dPid2;
        private double _runtimePid2;
        private double _intervalPid2;
        private double _minimumPid2;
        private double _mindestdrehzahlPid2;
        private double _pid2;
        private bool _isDeactivatedPid2;
        private bool _is010VActivePid2;

        /// <summary>
        /// Raised through OnPropertyChanged by the property setters so that bindings refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Private variables

        #region READ ONLY PID variables

        /// <summary>
        /// Has no change notification; it is filled once in the constructor.
        /// </summary>
        public Dictionary<byte, string> ModePid1 { get => _modePid1; set => _modePid1 = value; }
        public byte CurrentModePid1 { get => _currentModePid1; set { _currentModePid1 = value; OnPropertyChanged("CurrentModePid1"); } }
        public double TemperaturePid1 { get => _temperaturePid1; set { _temperaturePid1 = value; OnPropertyChanged("TemperaturePid1"); } }
        /// <summary>
        /// Can be negative; the sign is carried by the amplitude code, not by the P value written
        /// to the device.
        /// </summary>
        public double PPid1 { get => _pPid1; set { _pPid1 = value; OnPropertyChanged("PPid1"); } }
        public double IPid1 { get => _iPid1; set { _iPid1 = value; OnPropertyChanged("IPid1"); } }
        public double DPid1 { get => _dPid1; set { _dPid1 = value; OnPropertyChanged("DPid1"); } }
        /// <summary>
        /// Held in the device value divided by 10.
        /// </summary>
        public double RuntimePid1 { get => _runtimePid1; set { _runtimePid1 = value; OnPropertyChanged("RuntimePid1"); } }
        public double IntervalPid1 { get => _intervalPid1; set { _intervalPid1 = value; OnPropertyChanged("IntervalPid1"); } }
        public double MinimumPid1 { get => _minimumPid1; set { _minimumPid1 = value; OnPropertyChanged("MinimumPid1"); } }
        public double MindestdrehzahlPid1 { get => _mindestdrehzahlPid1; set { _mindestdrehzahlPid1 = value; OnPropertyChanged("MindestdrehzahlPid1"); } }
        public bool FreigabeExtPid1 { get => _freigabePid1; set { _freigabePid1 = value; OnPropertyChanged("FreigabeExtPid1"); } }
        public bool FreigabeExtPid2 { get => _freigabePid2; set { _freigabePid2 = value; OnPropertyChanged("FreigabeExtPid2"); } }
        /// <summary>
        /// Also notifies the two derived properties below, because their getters depend on this
        /// flag.
        /// </summary>
        public bool IsDeactivatedPid1
        {
            get => _isDeactivatedPid1;
            set
            {
                _isDeactivatedPid1 = value;
                OnPropertyChanged("IsDeactivatedPid1");
                OnPropertyChanged("Is010VActiveAndPidDeactivatedPid1");
                OnPropertyChanged("Is010VInActiveAndPidDeactivatedPid1");
            }
        }
        /// <summary>
        /// Also notifies both derived properties, for the same reason as IsDeactivatedPid1.
        /// </summary>
        public bool Is010VActivePid1
        {
            get => _is010VActivePid1;

            set
            {
                _is010VActivePid1 = value;
                OnPropertyChanged("Is010VActivePid1");
                OnPropertyChanged("Is010VActiveAndPidDeactivatedPid1");
                OnPropertyChanged("Is010VInActiveAndPidDeactivatedPid1");
            }
        }
        /// <summary>
        /// Computed only from the two flags; it has no backing field.
        /// </summary>
        public bool Is010VActiveAndPidDeactivatedPid1
        {
            get { return Is010VActivePid1 && IsDeactivatedPid1; }
        }
        /// <summary>
        /// True while PID1 is deactivated and 0–10 V is off.
        /// </summary>
        public bool Is010VInActiveAndPidDeactivatedPid1
        {
            get { return !Is010VActivePid1 && IsDeactivatedPid1; }
        }

        #endregion READ ONLY PID variables

        #region PID2

        /// <summary>
        /// Toggles PID2 in the same way as the PID1 handler: start with a full parameter write, or
        /// a bare stop.
        /// </summary>
        private void OnActivationDeactivationPid2ButtonClickEvent(object sender, RoutedEventArgs e)
        {
            if (IsDeactivatedPid2)
            {
                IsDeactivatedPid2 = false;
                m_ActivationDeactivation2Btn.Content = Globals.GetResourceValue("Deactivation_Button");
                StartPid2();
            }
            else
            {
                IsDeactivatedPid2 = true;
                m_ActivationDeactivation2Btn.Content = Globals.GetResourceValue("Activation_Button");
                StopPid(ModulIO.PidID.PID2);
            }
        }

        #endregion PID2

        #region READ ONLY PID2 variables

        /// <summary>
        /// Set once in the constructor, with no change notification.
        /// </summary>
        public Dictionary<byte, string> ModePid2 { get => _modePid2; set => _modePid2 = value; }
        public byte CurrentModePid2 { get => _currentModePid2; set { _currentModePid2 = value; OnPropertyChanged("CurrentModePid2"); } }
        public double TemperaturePid2 { get => _temperaturePid2; set { _temperaturePid2 = value; OnPropertyChanged("TemperaturePid2"); } }
        public double PPid2 { get => _pPid2; set { _pPid2 = value; OnPropertyChanged("PPid2"); } }
        public double IPid2 { get => _iPid2; set { _iPid2 = value; OnPropertyChanged("IPid2"); } }
        public double DPid2 { get => _dPid2; set { _dPid2 = value; OnPropertyChanged("DPid2"); } }
        public double RuntimePid2 { get => _runtimePid2; set { _runtimePid2 = value; OnPropertyChanged("RuntimePid2"); } }
        public double IntervalPid2 { get => _intervalPid2; set { _intervalPid2 = value; OnPropertyChanged("IntervalPid2"); } }
        public double MinimumPid2 { get => _minimumPid2; set { _minimumPid2 = value; OnPropertyChanged("MinimumPid2"); } }
        public double MindestdrehzahlPid2 { get => _mindestdrehzahlPid2; set { _mindestdrehzahlPid2 = value; OnPropertyChanged("MindestdrehzahlPid2"); } }
        /// <summary>
        /// Plain property without notification, so bindings do not see later changes.
        /// </summary>
        public double Pid2 { get => _pid2; set => _pid2 = value; }
        /// <summary>
        /// Notifies only the derived Is010VActiveAndPidDeactivatedPid2, the only derived property
        /// PID2 has.
        /// </summary>
        public bool IsDeactivatedPid2
        {
            get => _isDeactivatedPid2;
            set
            {
                _isDeactivatedPid2 = value;
                OnPropertyChanged("IsDeactivatedPid2");
                OnPropertyChanged("Is010VActiveAndPidDeactivatedPid2");
            }
        }
        public bool Is010VActivePid2
        {
            get => _is010VActivePid2;

            set
            {
                _is010VActivePid2 = value;
                OnPropertyChanged("Is010VActivePid2");
                OnPropertyChanged("Is010VActiveAndPidDeactivatedPid2");
            }
        }
        /// <summary>
        /// Recomputed on each read from Is010VActivePid2 and IsDeactivatedPid2.
        /// </summary>
        public bool Is010VActiveAndPidDeactivatedPid2
        {
            get { return Is010VActivePid2 && IsDeactivatedPid2; }
        }

        #endregion READ ONLY PID2 variables

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
