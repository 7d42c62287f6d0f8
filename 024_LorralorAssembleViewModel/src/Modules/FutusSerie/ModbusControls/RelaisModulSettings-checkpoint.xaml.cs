/*
 * Reads a relay module's settings over a Modbus serial port and shows them as setting controls in
 * four panels of this WPF user control. The constructor stores the port and module, makes the
 * control its own DataContext, then calls GetDataToControls. That method rebuilds every panel from
 * two eight-register reads, one starting at 2101 and one at 101. The controls call back into this
 * class: the address control goes through CheckAddresse before a change and ChangeAddress after
 * it, the hardware controls call ChangeHardware, and the reset control calls ResetModul.
 * Modul.Address is the bus address for every read, so each change to it must be pushed to all
 * child controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.View.Common.ModbusSettingsTemplates;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Modules.FutusSerie.ModbusControls
{
    /// <summary>
    /// Interaktionslogik für RelaisModulSettings.xaml
    /// </summary>
    public partial class RelaisModulSettings : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Definitions

        /// <summary>
        /// Receives the module's current address and the proposed one and returns whether the
        /// proposed address may be used.
        /// </summary>
        public delegate bool CheckAddresseDelegate(UInt16 oldAddress, UInt16 newAddress);

        #endregion Definitions


        #region Members

        /// <summary>
        /// Set from outside this class; while it is null, CheckAddresse accepts every new address.
        /// </summary>
        public CheckAddresseDelegate CheckAddresseFunction;

        /// <summary>
        /// Used for every register read in this class and passed to each setting control; its
        /// connection settings also supply the parity and baud rate shown.
        /// </summary>
        private FutusModbusComPort _serialPort;

        private string _test;

        /// <summary>
        /// Backing field for Modul; the constructor uses an as-cast, so it is null when the given
        /// module is not a RelaisModul, and GetDataToControls then fails inside its try block and
        /// only logs.
        /// </summary>
        private RelaisModul _currentModule;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion Members


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RelaisModulSettings"/> class.
        /// </summary>
        /// <param name="modul">The modul.</param>
        /// <param name="comPort">The com port.</param>
        public RelaisModulSettings(ModulBase modul, FutusModbusComPort comPort)
        {
            // InitializeComponent must run before the panels are touched, and _serialPort and
            // Modul must be assigned before GetDataToControls reads them.
            InitializeComponent();
            _serialPort = comPort;
            Modul = modul as RelaisModul;
            Test = "test";
            // Bindings in the XAML resolve against this control's own properties, such as Modul
            // and Test.
            DataContext = this;
            GetDataToControls();
        }

        #endregion Constructor


        #region Methods

        /// <summary>
        /// Gets the data to controls.
        /// </summary>
        private void GetDataToControls()
        {
            try
            {
                // Clearing first lets ResetModul call this method again without duplicating
                // controls.
                GeneralSettingsPanel.Children.Clear();
                ModulDataPanel.Children.Clear();
                HardwareSettingsPanel.Children.Clear();
                AcknowloegeButtonPanel.Children.Clear();

                // Add empty pin settings controls
                GeneralSettingsPanel.Children.Add(new PinSettingControl());
                // Each panel starts with an empty PinSettingControl; ChangeHardware filters
                // children by type with OfType, so these placeholders are skipped there.
                ModulDataPanel.Children.Add(new PinSettingControl());
                HardwareSettingsPanel.Children.Add(new PinSettingControl());
                AcknowloegeButtonPanel.Children.Add(new PinSettingControl());

                // Captured once for the constructors below; later address changes reach the
                // controls through ChangeAddress, not through this local.
                byte address = (byte)Modul.Address;
                //Serial Port
                System.IO.Ports.Parity parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), (_serialPort.ConnectInfo.GetStringSetting(InterfaceSettingIndex.Parity)), true);
                // The stored baud rate is divided by 100 before parsing, e.g. 9600 becomes "96";
                // Enum.Parse turns a numeric string into the enum value with that number. Parity
                // is parsed by name ignoring case, so "even" gives Parity.Even; text that matches
                // no name throws and ends the method in the catch block.
                FutusModbusComPort.SupportedBaudrates baudrate = (FutusModbusComPort.SupportedBaudrates)Enum.Parse(typeof(FutusModbusComPort.SupportedBaudrates), (_serialPort.ConnectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue)/100).ToString(), true);

                // General Settings
                GeneralSettingsPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 1, SelectedValue = Modul.DisplayName, RawValue = (UInt16)Modul.FutusModulType, DisplayName = Globals.GetResourceValue("RelaisName") });
                // The leading "v" is stripped before conversion, so "v12" gives a raw value of 12;
                // text that is not a number after stripping throws.
                GeneralSettingsPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2, SelectedValue = Modul.Firmware, RawValue = Convert.ToUInt16(Modul.Firmware.Replace("v", string.Empty)), DisplayName = Globals.GetResourceValue("TasterFirmware") });
                GeneralSettingsPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 3, SelectedValue = "On / Off", RawValue = 1, DisplayName = Globals.GetResourceValue("ControlMode") });

                // CheckAddresse can refuse a new address before it is written, and ChangeAddress
                // retargets all controls afterwards; the allowed range comes from the module.
                GeneralSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address) { RegisterId = 4, SelectedValue = Modul.Address, RawValue = (UInt16)Modul.Address, BeforeChangeFunction = CheckAddresse, AfterChangeFunction = ChangeAddress, Min = Modul.MinAddress, Max = Modul.MaxAddress, DecimalPlaces = 0, Writeable = true, DisplayName = Globals.GetResourceValue("TasterAddress") });

                GeneralSettingsPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 5, SelectedValue = baudrate, EnumType = PossibleEnumTypes.Baudrate, DisplayName = Globals.GetResourceValue("Baudrate") });
                GeneralSettingsPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 6, SelectedValue = parity, EnumType = PossibleEnumTypes.Parity, DisplayName = Globals.GetResourceValue("Parity") });

                // Index i of this array holds register 2101 + i; the values fill the enum controls
                // below and also decide the limits of the hardware controls.
                DoubleN[] holdingRegisters2100 = _serialPort.ReadRegister((byte)Modul.Address, 2101, 8);

                // Each value is parsed from its string form into RXConfigTypes, so a stored 2
                // selects the member whose value is 2; a value that does not parse throws and
                // stops the remaining controls from being added.
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2101, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T1", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[0].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2102, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T2", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[1].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2103, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T3", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[2].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2104, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T4", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[3].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2105, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T5", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[4].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2106, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T6", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[5].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2107, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T7", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[6].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });
                ModulDataPanel.Children.Add(new EnumSettingControl(_serialPort, address) { RegisterId = 2108, Readable = true, Writeable = true, DisplayName = Globals.GetResourceValue("Timer") + " T8", SelectedValue = (RXConfigTypes) Enum.Parse(typeof(RXConfigTypes), holdingRegisters2100[7].Value.ToString()), EnumType = PossibleEnumTypes.RxConfig, AfterChangeFunction = ChangeAddress });

                // Write-only control for register 9999 with range 0 to 1; after a change it calls
                // ResetModul.
                AcknowloegeButtonPanel.Children.Add(new NumericSettingControl(_serialPort, address, 0, 1) { RegisterId = 9999, Min = 0, Max = 1, DecimalPlaces = 0, Readable = false, Writeable = true, DisplayName = Globals.GetResourceValue("Reset"), LineMargin = new Thickness(10, 15, 0, 2.5), AfterChangeFunction = ResetModul});

                // Entry i holds the limits for hardware register 101 + i. An entry is null when
                // the matching 2101 + i value is missing, and the constructors below then throw on
                // minMax[i], which the catch block logs.
                MinMaxDec[] minMax = SetMinMax(holdingRegisters2100);

                // Index i of this array holds register 101 + i, matching the limits entry with the
                // same index.
                DoubleN[] holdingRegisters100 = _serialPort.ReadRegister((byte)Modul.Address, 101, 8);

                // The raw register value, divisor and signedness go into the constructor so the
                // first displayed value is already scaled; the initializer then applies the
                // remaining limits.
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[0].Value, minMax[0].Divisor, minMax[0].Signed) { RegisterId = 101, Signed = minMax[0].Signed, Min = minMax[0].Min, Max = minMax[0].Max, DecimalPlaces = minMax[0].DecimalPlaces, Readable = minMax[0].Readable, Writeable = minMax[0].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T1", AfterChangeFunction = ChangeHardware});
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[1].Value, minMax[1].Divisor, minMax[1].Signed) { RegisterId = 102, Signed = minMax[1].Signed, Min = minMax[1].Min, Max = minMax[1].Max, DecimalPlaces = minMax[1].DecimalPlaces, Readable = minMax[1].Readable, Writeable = minMax[1].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T2", AfterChangeFunction = ChangeHardware });
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[2].Value, minMax[2].Divisor, minMax[2].Signed) { RegisterId = 103, Signed = minMax[2].Signed, Min = minMax[2].Min, Max = minMax[2].Max, DecimalPlaces = minMax[2].DecimalPlaces, Readable = minMax[2].Readable, Writeable = minMax[2].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T3", AfterChangeFunction = ChangeHardware });
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[3].Value, minMax[3].Divisor, minMax[3].Signed) { RegisterId = 104, Signed = minMax[3].Signed, Min = minMax[3].Min, Max = minMax[3].Max, DecimalPlaces = minMax[3].DecimalPlaces, Readable = minMax[3].Readable, Writeable = minMax[3].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T4", AfterChangeFunction = ChangeHardware });
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[4].Value, minMax[4].Divisor, minMax[4].Signed) { RegisterId = 105, Signed = minMax[4].Signed, Min = minMax[4].Min, Max = minMax[4].Max, DecimalPlaces = minMax[4].DecimalPlaces, Readable = minMax[4].Readable, Writeable = minMax[4].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T5", AfterChangeFunction = ChangeHardware });
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[5].Value, minMax[5].Divisor, minMax[5].Signed) { RegisterId = 106, Signed = minMax[5].Signed, Min = minMax[5].Min, Max = minMax[5].Max, DecimalPlaces = minMax[5].DecimalPlaces, Readable = minMax[5].Readable, Writeable = minMax[5].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T6", AfterChangeFunction = ChangeHardware });
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[6].Value, minMax[6].Divisor, minMax[6].Signed) { RegisterId = 107, Signed = minMax[6].Signed, Min = minMax[6].Min, Max = minMax[6].Max, DecimalPlaces = minMax[6].DecimalPlaces, Readable = minMax[6].Readable, Writeable = minMax[6].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T7", AfterChangeFunction = ChangeHardware });
                HardwareSettingsPanel.Children.Add(new NumericSettingControl(_serialPort, address, holdingRegisters100[7].Value, minMax[7].Divisor, minMax[7].Signed) { RegisterId = 108, Signed = minMax[7].Signed, Min = minMax[7].Min, Max = minMax[7].Max, DecimalPlaces = minMax[7].DecimalPlaces, Readable = minMax[7].Readable, Writeable = minMax[7].Writeable, DisplayName = Globals.GetResourceValue("Timer") + " T8", AfterChangeFunction = ChangeHardware });
            }
            catch (Exception e)
            {
                // Controls added before the failure stay in the panels, so a failed read or parse
                // leaves the panels partly filled.
                Log.Error("Error during getting Data for Modbus Element.", e);
            }
        }

        /// <summary>
        /// Routine fired by the reset button. Sets the module address back to 1 and reloads the values
        /// </summary>
        private void ResetModul(UInt16 adress)
        {
            // Sets the local address to 1 and pushes it to every control, so the reload below
            // reads from address 1.
            ChangeAddress(1);

            // Blocks the calling thread for 500 ms before the registers are read again.
            System.Threading.Thread.Sleep(500);

            // Rebuilds all four panels from new reads at the new address.
            GetDataToControls();

        }

        /// <summary>
        /// Stores the new address on the module and copies it into every child control of all four
        /// panels, so their later reads and writes go to that address.
        /// </summary>
        private void ChangeAddress(UInt16 obj)
        {
            Modul.Address = obj;

            foreach (var item in GeneralSettingsPanel.Children)
            {
                (item as SettingsControlBase).ModulAddress = (byte)Modul.Address;
            }
            foreach (var item in ModulDataPanel.Children)
            {
                (item as SettingsControlBase).ModulAddress = (byte)Modul.Address;
            }
            foreach (var item in HardwareSettingsPanel.Children)
            {
                (item as SettingsControlBase).ModulAddress = (byte)Modul.Address;
            }
            foreach (var item in AcknowloegeButtonPanel.Children)
            {
                (item as SettingsControlBase).ModulAddress = (byte)Modul.Address;
            }
        }

        private bool CheckAddresse(UInt16 obj)
        {
            // The delegate receives the module's current address first and the proposed address
            // second.
            return CheckAddresseFunction == null || CheckAddresseFunction((UInt16) Modul.Address, obj);
        }

        private void UpdateSettings()
        {
            // ChangeHardware does not read its argument, so 0 here only fills the parameter.
            ChangeHardware(0);
        }

        private void ChangeHardware(UInt16 obj)
        {
            // Both blocks are read again so that limits and shown values follow the device after
            // any hardware change.
            DoubleN[] holdingRegisters2100 = _serialPort.ReadRegister((byte)Modul.Address, 2101, 8);
            DoubleN[] registers100 = _serialPort.ReadRegister((byte)Modul.Address, 101, 8);


            // Limits are rebuilt from the fresh 2101 block, one entry per register, in the same
            // order.
            var limits = SetMinMax(holdingRegisters2100);

            foreach (var control in HardwareSettingsPanel.Children.OfType<NumericSettingControl>())
            {
                // Maps the register id to an array index, e.g. register 103 gives 103 - 100 - 1 =
                // 2.
                int index = (control as SettingsControlBase).RegisterId - 100 - 1;
                // A control is left unchanged when its index is past the read data, when the
                // device returned no value, or when no limits exist for that register.
                if (index < registers100.Count() && registers100[index].HasValue && limits[index] != null)
                {
                    control.Min = limits[index].Min;
                    control.Max = limits[index].Max;
                    control.DecimalPlaces = limits[index].DecimalPlaces;
                    control.Divisor = limits[index].Divisor;
                    control.Writeable = limits[index].Writeable;
                    control.Readable = limits[index].Readable;
                    // The value is set after the divisor and limits so that it is shown with the
                    // new scaling.
                    control.SetValue(registers100[index]);
                }
            }

            foreach (var control in ModulDataPanel.Children.OfType<EnumSettingControl>())
            {
                // Same mapping for the 2101 block, e.g. register 2105 gives index 4.
                int index = (control as SettingsControlBase).RegisterId - 2100 - 1;
                if (index < holdingRegisters2100.Count() && holdingRegisters2100[index].HasValue)
                {
                    control.SetValue(holdingRegisters2100[index]);
                }
            }
        }

        private void GetHardwareSettings(UInt16 obj)
        {
            // Puts every numeric control in the acknowledge panel back to 0.
            foreach (var control in AcknowloegeButtonPanel.Children.OfType<NumericSettingControl>())
            {
                control.SetValue(0);
            }
        }

        private MinMaxDec[] SetMinMax(DoubleN[] values2100)
        {

            // Holds one result per input value, in the same order, so index i always matches
            // register 2101 + i.
            MinMaxDec[] minMax = new MinMaxDec[values2100.Length];


            for (int i = 0; i < values2100.Length; i++)
            {
                minMax[i] = SetMinMax(values2100[i]);
            }

            return minMax;
        }


        private MinMaxDec SetMinMax(DoubleN value2100)
        {
            MinMaxDec minMax = new MinMaxDec();

            // A missing register value gives a null entry instead of limits; ChangeHardware checks
            // for this null before using an entry.
            if (value2100 == null || !value2100.HasValue)
            {
                return null;
            }

            // Any value that is present gives the same fixed limits: range 0 to 1, no decimals,
            // divisor 1, unsigned, readable and writeable. The register's actual number plays no
            // part in the limits.
            minMax.Min = 0;
            minMax.Max = 1;
            minMax.DecimalPlaces = 0;
            minMax.Divisor = 1;
            minMax.Signed = false;
            minMax.Readable = true;
            minMax.Writeable = true;

            return minMax;
        }

        #endregion Methods                                   


        #region propertys

        public string Test
        {
            // Plain backing-field property that raises no change notification; the constructor
            // sets it to "test".
            get { return _test; }
            set { _test = value; }
        }

        /// <summary>
        /// The currently used module.
        /// </summary>
        public RelaisModul Modul
        {
            get { return _currentModule; }
            // Only the constructor assigns the module; everything else changes just its Address
            // through ChangeAddress.
            private set { _currentModule = value; }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when at least one handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion propertys
    }
}
