/*
 * Builds a settings page for a temperature module on a Modbus bus, with six panels of setting
 * controls that each talk to one register through the shared com port. initDisplay reads the
 * module's registers and fills the panels. The TX configuration block (registers 2101–2112) drives
 * most of the page. disableRegisterFromConfiguration turns each channel's code into readable and
 * writeable flags plus follow-up reads, and convert turns the same codes into range and scaling
 * for the setpoint registers 101–112. Controls call back after a change: some rebuild the whole
 * page after a pause, others zero the filter panel, and the address control goes through a
 * caller-supplied check and then pushes the new address to the controls.
 * AfterChangeFunctionDelegate does the same reads again but updates the existing controls, mapping
 * each RegisterId back to an array index.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.View.Common.ModbusSettingsTemplates;
using Lorralor.Assemble.View.Common.ModbusSettingsTemplates.Models;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Modules.FutusSerie.ModbusControls
{
    /// <summary>
    /// Interaction logic for TemperaturModulSettings.xaml
    /// </summary>
    public partial class TemperaturModulSettings : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Signature for the caller's address check. It receives the module's current address and
        /// the proposed new one and returns whether the change may go ahead.
        /// </summary>
        public delegate bool CheckAddresseDelegate(ushort oldAddress, ushort newAddress);
        /// <summary>
        /// Optional hook that CheckAddresseFunction_generall reads only when a change happens, so
        /// it can still be assigned after construction. While it stays null, every address change
        /// is accepted.
        /// </summary>
        public CheckAddresseDelegate CheckAddresseFunction = null;

        /// <summary>
        /// One port shared by every setting control built here and by each direct register read in
        /// this class. It is cast to ModbusComPort to reach ConnectInfo for the baud rate and
        /// parity.
        /// </summary>
        FutusModbusComPort comPort;
        String test;
        /// <summary>
        /// Backing field for Modul. Its Address is the bus address used by each read in this class
        /// and handed to every control at construction.
        /// </summary>
        TemperaturModul modul;

        /// <summary>
        /// Plain string property that the constructor sets to "Test". Because DataContext is this
        /// instance, it is reachable from bindings.
        /// </summary>
        public String Test
        {
            get { return this.test; }
            set { this.test = value; }
        }

        /// <summary>
        /// Exposes the module to bindings. The setter is private, so only the constructor's cast
        /// assigns it, while its Address can still change through the address hook.
        /// </summary>
        public TemperaturModul Modul
        {
            get { return this.modul; }
            private set { this.modul = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when at least one handler is attached,
        /// which avoids invoking a null delegate.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Expects a TemperaturModul passed as ModulBase; the explicit cast throws
        /// InvalidCastException for any other module type before anything is built. initDisplay
        /// reads registers straight away, so the port has to be usable here. Read failures end in
        /// its logged catch, not in the constructor.
        /// </summary>
        public TemperaturModulSettings(ModulBase modul, FutusModbusComPort comPort)
        {
            InitializeComponent();
            this.comPort = comPort;
            this.Modul = (TemperaturModul)modul;

            this.Test = "Test";
            // Setting the DataContext to this instance lets bindings in the XAML resolve against
            // this object's properties, such as Test and Modul.
            this.DataContext = this;

            // First build of all panels. The safety callback calls initDisplay again later, which
            // is why initDisplay clears the panels before adding anything.
            initDisplay();
        }

        /// <summary>
        /// Rebuilds all six panels from scratch: it clears them, reads the module's registers and
        /// adds one control per register. Read order matters. First come registers 7–8, then the TX
        /// configuration at 2101–2112, which also feeds the output, filter and cut-off controls.
        /// Only after convert has used that configuration are the setpoints at 101–112 read into
        /// the same variable. Any exception stops the build where it happened and is logged, so the
        /// controls added up to that point stay on screen.
        /// </summary>
        private void initDisplay()
        {
            try
            {
                // Clearing first keeps repeated calls, for example from the safety callback, from
                // stacking duplicate controls in the panels.
                generell.Children.Clear();
                bus_register_sollwerte.Children.Clear();
                bus_register_abschaltungen.Children.Clear();
                txconfig.Children.Clear();
                outconfig.Children.Clear();
                regler_filter.Children.Clear();

                // Each of the six panels begins with a PinSettingControl. The refresh in
                // AfterChangeFunctionDelegate picks children with OfType and, apart from the
                // cut-off panel, derives indexes from RegisterId rather than from child position.
                generell.Children.Add(new PinSettingControl());
                bus_register_sollwerte.Children.Add(new PinSettingControl());
                bus_register_abschaltungen.Children.Add(new PinSettingControl());
                txconfig.Children.Add(new PinSettingControl());
                outconfig.Children.Add(new PinSettingControl());
                regler_filter.Children.Add(new PinSettingControl());

                // Narrowing to byte keeps only the low eight bits of Modul.Address, so 300 would
                // become 44. This byte is the address handed to every control constructed below,
                // while the direct reads cast Modul.Address again each time.
                byte address = (byte)this.Modul.Address;
                Lorralor.Assemble.Model.Common.DoubleN[] values;

                // The baud rate from the port settings is divided by 100, turned into a string and
                // parsed as SupportedBaudrates. Enum.Parse accepts a numeric string as the
                // underlying value, so 19200 gives "192" and the member with value 192. If the
                // setting is missing, int.MinValue / 100 = -21474836 is parsed instead. This value
                // only seeds the display of register 5 and is not read from the device.
                FutusModbusComPort.SupportedBaudrates baudrate = (FutusModbusComPort.SupportedBaudrates)Enum.Parse(typeof(FutusModbusComPort.SupportedBaudrates), (((ModbusComPort)this.comPort).ConnectInfo.GetIntSetting(InterfaceSettingIndex.Baudrate, int.MinValue) / 100).ToString(), true);
                // Parity comes from the port settings by name, case-insensitively, so "even"
                // yields Parity.Even. A name that is not a Parity member makes Enum.Parse throw
                // ArgumentException, and the build ends in the catch.
                System.IO.Ports.Parity parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), ((ModbusComPort)this.comPort).ConnectInfo.GetStringSetting(InterfaceSettingIndex.Parity), true);

                //----------------------------------------------------------- Hauptmodbus -----------------------------------------------------------

                //Modultyp
                generell.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 1,
                    SelectedValue = this.Modul.DisplayName,
                    RawValue = (ushort)this.Modul.FutusModulType,
                    DisplayName = Globals.GetResourceValue("Modultyp")
                });
                //Firmware
                generell.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2,
                    SelectedValue = this.Modul.Firmware,
                    RawValue = Convert.ToUInt16(this.Modul.Firmware.Replace("V", String.Empty)),
                    DisplayName = Globals.GetResourceValue("Firmware")
                });
                //Modulnummer
                generell.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 3,
                    SelectedValue = "1",
                    RawValue = 1,
                    DisplayName = Globals.GetResourceValue("Modulnummer")
                });
                //Modul-Adresse
                generell.Children.Add(new NumericSettingControl(this.comPort, address)
                {
                    RegisterId = 4,
                    SelectedValue = this.Modul.Address,
                    RawValue = (ushort)this.Modul.Address,
                    BeforeChangeFunction = this.CheckAddresseFunction_generall,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety2,
                    Min = this.Modul.MinAddress,
                    Max = this.Modul.MaxAddress,
                    DecimalPlaces = 0,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modul-Adresse")
                });
                //Baudrate
                generell.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 5,
                    SelectedValue = baudrate,
                    EnumType = PossibleEnumTypes.SupportedBaudrates,
                    DisplayName = Globals.GetResourceValue("Baudrate")
                });
                //Parität
                generell.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 6,
                    SelectedValue = parity,
                    EnumType = PossibleEnumTypes.Parity,
                    DisplayName = Globals.GetResourceValue("Parität")
                });
                //Aktualisierungsrate
                values = this.comPort.ReadRegister((Byte)this.Modul.Address, 7, 2);
                // Registers 7 and 8 are read together; only values[1], the content of register 8,
                // seeds the update-rate control, with divisor 10, one decimal place and a range of
                // 0.1 to 6000. The controls for registers 1–6 above take nothing from the device.
                // Type, firmware and address come from Modul, register 3 always shows 1, and baud
                // rate and parity come from the port. The firmware string drops every "V" before
                // Convert.ToUInt16, so "V105" gives 105, while a dotted text such as "V1.05"
                // throws FormatException and ends the build.
                generell.Children.Add(new NumericSettingControl(this.comPort, address, values[1].Value, 10)
                {
                    RegisterId = 8,
                    Min = 0.1,
                    Max = 6000,
                    DecimalPlaces = 1,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Aktualisierungsrate")
                });
                //----------------------------------------------------------- Hauptmodbus -----------------------------------------------------------

                //----------------------------------------------------------- TX - Konfiguration

                values = this.comPort.ReadRegister((Byte)this.Modul.Address, 2101, 12);

                // values now holds registers 2101–2112, with index k standing for register 2101 +
                // k, and each entry is one channel's configuration code. The code is parsed into
                // TXConfigTypes through its numeric string, so a whole number becomes the member
                // with that underlying value, while a value with a fraction would not parse.
                // Changing any of the twelve TX controls runs the safety callback, which rebuilds
                // the whole page.
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2101,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Warmluftklappe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[0].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });

                // Same pattern as the first TX control, one index further: values[1] for register
                // 2102.
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2102,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Kaltluftklappe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[1].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });

                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2103,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Umluftkappe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[2].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2104,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Zuluftklappe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[3].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2105,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Abluftklappe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[4].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2106,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Raumluftklappe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[5].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2107,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil öffnen",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[6].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2108,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil schließen",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[7].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2109,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Pumpe",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[8].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2110,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bypass",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[9].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2111,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Frostschutz",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[10].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });
                // Last TX control, values[11] for register 2112. ReadRegister must have returned
                // at least twelve entries, or this index throws and the build stops before the
                // output section.
                txconfig.Children.Add(new EnumSettingControl(this.comPort, address)
                {
                    RegisterId = 2112,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Überhitzungsschutz",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), values[11].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfigTypes,
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });

                //----------------------------------------------------------- TX - Konfiguration Ende

                DoubleN[] safe = new DoubleN[12];
                // Four arrays parallel to the twelve TX channels. disableRegisterFromConfiguration
                // fills index i of each from the code at values[i], which at this point still
                // holds the 2101–2112 block.
                DoubleN[] booleaned = new DoubleN[12];
                bool[] readableRes = new bool[12];
                bool[] writeableRes = new bool[12];
                // Must run after the TX block is read and before values is overwritten by the
                // setpoint read, because its flags and extra register reads depend on those
                // configuration codes.
                this.disableRegisterFromConfiguration(ref values, ref safe, ref readableRes, ref writeableRes, ref booleaned);

                // Output controls for registers 3101–3112, one per channel, index i for register
                // 3101 + i. Readable and Writeable are both taken from readableRes. So a channel
                // whose code is 36 gets an active control seeded from the register read in
                // disableRegisterFromConfiguration, and every other channel shows an inactive 0.
                // The range is 0 to 1 with no decimals and divisor 1.
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[0].Value, 1)
                {
                    RegisterId = 3101,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[0],
                    Writeable = readableRes[0],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Warmluftklappe (0: Aus/1: An)"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[1].Value, 1)
                {
                    RegisterId = 3102,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[1],
                    Writeable = readableRes[1],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Kaltluftklappe (0: Aus/1: An)"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[2].Value, 1)
                {
                    RegisterId = 3103,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[2],
                    Writeable = readableRes[2],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Umluftkappe"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[3].Value, 1)
                {
                    RegisterId = 3104,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[3],
                    Writeable = readableRes[3],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Zuluftklappe"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[4].Value, 1)
                {
                    RegisterId = 3105,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[4],
                    Writeable = readableRes[4],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Abluftklappe"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[5].Value, 1)
                {
                    RegisterId = 3106,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[5],
                    Writeable = readableRes[5],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Raumluftklappe"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[6].Value, 1)
                {
                    RegisterId = 3107,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[6],
                    Writeable = readableRes[6],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil öffnen"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[7].Value, 1)
                {
                    RegisterId = 3108,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[7],
                    Writeable = readableRes[7],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil schließen"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[8].Value, 1)
                {
                    RegisterId = 3109,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[8],
                    Writeable = readableRes[8],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Pumpe"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[9].Value, 1)
                {
                    RegisterId = 3110,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[9],
                    Writeable = readableRes[9],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bypass"
                });
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[10].Value, 1)
                {
                    RegisterId = 3111,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[10],
                    Writeable = readableRes[10],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Frostschutz"
                });
                // Last output control, index 11 for register 3112, configured like the eleven
                // before it.
                outconfig.Children.Add(new NumericSettingControl(this.comPort, address, safe[11].Value, 1)
                {
                    RegisterId = 3112,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = readableRes[11],
                    Writeable = readableRes[11],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Überhitzungsschutz"
                });

                // Filter controls for registers 9101–9112 start at 0 and are never read back,
                // since Readable is false. Each one is writeable only when its channel's code is
                // 37. A change in any of them runs AfterChangeFunctionDelegate_Reset, which puts
                // every NumericSettingControl in this panel back to 0.
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9101,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[0],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Warmluftklappe (0: Aus/1: An)",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9102,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[1],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Kaltluftklappe (0: Aus/1: An)",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9103,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[2],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Umluftkappe",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9104,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[3],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Zuluftklappe",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9105,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[4],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Abluftklappe",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9106,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[5],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Raumluftklappe",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9107,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[6],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil öffnen",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9108,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[7],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil schließen",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9109,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[8],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Pumpe",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9110,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[9],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bypass",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9111,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[10],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Frostschutz",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });
                // Last per-channel filter control, index 11 for register 9112. The controls for
                // 9100, 9300 and 9999 added after it do not depend on any channel flag and are
                // always writeable.
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9112,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = writeableRes[11],
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Überhitzungsschutz",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });

                //----------------------------------------------------------- Sperr_Filter
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9100,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Sperr_Filter") + " (0:Aus / 1:An)",
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_Reset
                });

                //NumericSettingControl Sperr_Filter_Verhalten
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9300,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Sperr_Filter_Verhalten"),
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });

                // Register 9999 sits at the end of the filter panel, with extra top margin to set
                // it apart. Like 9300, a change here runs the safety callback (500 ms pause, then
                // a full rebuild), whereas 9100 only zeroes the panel through the reset hook.
                regler_filter.Children.Add(new NumericSettingControl(this.comPort, address, 0, 1)
                {
                    RegisterId = 9999,
                    Min = 0,
                    Max = 1,
                    DecimalPlaces = 0,
                    Readable = false,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Einstellungen übernehmen"),
                    LineMargin = new Thickness(10, 15, 0, 2.5),
                    AfterChangeFunction = this.AfterChangeFunctionDelegate_safety
                });

                // convert runs on values while it still holds the TX configuration codes, not the
                // setpoints. The next statement reuses values for registers 101–112, so moving
                // this call below that read would derive the setpoint scaling from the wrong data.
                // Example: a code of 145 at values[0] gives the first setpoint a range of 0–100,
                // divisor 1 and write access.
                MinMaxDec[] unSafeMinMax = this.convert(values);

                //----------------------------------------------------------- Bus-Register Sollwerte -----------------------------------------------------------
                values = this.comPort.ReadRegister((Byte)this.Modul.Address, 101, 12);
                // Setpoint controls for registers 101–112, read just above into values, with index
                // k standing for register 101 + k. Each takes divisor, sign, range, decimals and
                // access from unSafeMinMax[k]. When the configuration entry at k had no value,
                // convert returned null and this property access throws NullReferenceException,
                // ending the build in the catch. A code that convert does not list yields an
                // object with unassigned fields instead.
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[0].Value, unSafeMinMax[0].Divisor, unSafeMinMax[0].Signed)
                {
                    RegisterId = 101,
                    Signed = unSafeMinMax[0].Signed,
                    Min = unSafeMinMax[0].Min,
                    Max = unSafeMinMax[0].Max,
                    DecimalPlaces = unSafeMinMax[0].DecimalPlaces,
                    Readable = unSafeMinMax[0].Readable,
                    Writeable = unSafeMinMax[0].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Warmluftklappe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[1].Value, unSafeMinMax[1].Divisor, unSafeMinMax[1].Signed)
                {
                    RegisterId = 102,
                    Signed = unSafeMinMax[1].Signed,
                    Min = unSafeMinMax[1].Min,
                    Max = unSafeMinMax[1].Max,
                    DecimalPlaces = unSafeMinMax[1].DecimalPlaces,
                    Readable = unSafeMinMax[1].Readable,
                    Writeable = unSafeMinMax[1].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Kaltluftklappe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[2].Value, unSafeMinMax[2].Divisor, unSafeMinMax[2].Signed)
                {
                    RegisterId = 103,
                    Signed = unSafeMinMax[2].Signed,
                    Min = unSafeMinMax[2].Min,
                    Max = unSafeMinMax[2].Max,
                    DecimalPlaces = unSafeMinMax[2].DecimalPlaces,
                    Readable = unSafeMinMax[2].Readable,
                    Writeable = unSafeMinMax[2].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Umluftkappe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[3].Value, unSafeMinMax[3].Divisor, unSafeMinMax[3].Signed)
                {
                    RegisterId = 104,
                    Signed = unSafeMinMax[3].Signed,
                    Min = unSafeMinMax[3].Min,
                    Max = unSafeMinMax[3].Max,
                    DecimalPlaces = unSafeMinMax[3].DecimalPlaces,
                    Readable = unSafeMinMax[3].Readable,
                    Writeable = unSafeMinMax[3].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Zuluftklappe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[4].Value, unSafeMinMax[4].Divisor, unSafeMinMax[4].Signed)
                {
                    RegisterId = 105,
                    Signed = unSafeMinMax[4].Signed,
                    Min = unSafeMinMax[4].Min,
                    Max = unSafeMinMax[4].Max,
                    DecimalPlaces = unSafeMinMax[4].DecimalPlaces,
                    Readable = unSafeMinMax[4].Readable,
                    Writeable = unSafeMinMax[4].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Abluftklappe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[5].Value, unSafeMinMax[5].Divisor, unSafeMinMax[5].Signed)
                {
                    RegisterId = 106,
                    Signed = unSafeMinMax[5].Signed,
                    Min = unSafeMinMax[5].Min,
                    Max = unSafeMinMax[5].Max,
                    DecimalPlaces = unSafeMinMax[5].DecimalPlaces,
                    Readable = unSafeMinMax[5].Readable,
                    Writeable = unSafeMinMax[5].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Raumluftklappe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[6].Value, unSafeMinMax[6].Divisor, unSafeMinMax[6].Signed)
                {
                    RegisterId = 107,
                    Signed = unSafeMinMax[6].Signed,
                    Min = unSafeMinMax[6].Min,
                    Max = unSafeMinMax[6].Max,
                    DecimalPlaces = unSafeMinMax[6].DecimalPlaces,
                    Readable = unSafeMinMax[6].Readable,
                    Writeable = unSafeMinMax[6].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil öffnen"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[7].Value, unSafeMinMax[7].Divisor, unSafeMinMax[7].Signed)
                {
                    RegisterId = 108,
                    Signed = unSafeMinMax[7].Signed,
                    Min = unSafeMinMax[7].Min,
                    Max = unSafeMinMax[7].Max,
                    DecimalPlaces = unSafeMinMax[7].DecimalPlaces,
                    Readable = unSafeMinMax[7].Readable,
                    Writeable = unSafeMinMax[7].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Mischventil schließen"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[8].Value, unSafeMinMax[8].Divisor, unSafeMinMax[8].Signed)
                {
                    RegisterId = 109,
                    Signed = unSafeMinMax[8].Signed,
                    Min = unSafeMinMax[8].Min,
                    Max = unSafeMinMax[8].Max,
                    DecimalPlaces = unSafeMinMax[8].DecimalPlaces,
                    Readable = unSafeMinMax[8].Readable,
                    Writeable = unSafeMinMax[8].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Pumpe"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[9].Value, unSafeMinMax[9].Divisor, unSafeMinMax[9].Signed)
                {
                    RegisterId = 110,
                    Signed = unSafeMinMax[9].Signed,
                    Min = unSafeMinMax[9].Min,
                    Max = unSafeMinMax[9].Max,
                    DecimalPlaces = unSafeMinMax[9].DecimalPlaces,
                    Readable = unSafeMinMax[9].Readable,
                    Writeable = unSafeMinMax[9].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bypass"
                });
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[10].Value, unSafeMinMax[10].Divisor, unSafeMinMax[10].Signed)
                {
                    RegisterId = 111,
                    Signed = unSafeMinMax[10].Signed,
                    Min = unSafeMinMax[10].Min,
                    Max = unSafeMinMax[10].Max,
                    DecimalPlaces = unSafeMinMax[10].DecimalPlaces,
                    Readable = unSafeMinMax[10].Readable,
                    Writeable = unSafeMinMax[10].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Frostschutz"
                });
                // Last setpoint control, values[11] and unSafeMinMax[11] for register 112. This is
                // the final read-dependent step before the cut-off section.
                bus_register_sollwerte.Children.Add(new NumericSettingControl(this.comPort, address, values[11].Value, unSafeMinMax[11].Divisor, unSafeMinMax[11].Signed)
                {
                    RegisterId = 112,
                    Signed = unSafeMinMax[11].Signed,
                    Min = unSafeMinMax[11].Min,
                    Max = unSafeMinMax[11].Max,
                    DecimalPlaces = unSafeMinMax[11].DecimalPlaces,
                    Readable = unSafeMinMax[11].Readable,
                    Writeable = unSafeMinMax[11].Writeable,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Überhitzungsschutz"
                });

                //----------------------------------------------------------- Bus-Register Sollwerte ENDE-----------------------------------------------------------


                //----------------------------------------------------------- Bus-Register Abschaltungen -----------------------------------------------------------

                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[0].Value, 1, false)
                {
                    RegisterId = 1101,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[0],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Warmluftklappe"
                });
                // Cut-off controls use the odd ids 1101, 1103, … 1123, that is 1101 + 2k for
                // channel k, the same stride disableRegisterFromConfiguration uses for its
                // ReadInteger calls. Each starts from booleaned[k] with divisor 1, unsigned,
                // integer only, up to int.MaxValue. None is writeable, and only channels coded 37
                // are readable.
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[1].Value, 1, false)
                {
                    RegisterId = 1103,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[1],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Kaltluftklappe"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[2].Value, 1, false)
                {
                    RegisterId = 1105,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[2],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Umluftkappe"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[3].Value, 1, false)
                {
                    RegisterId = 1107,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[3],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Zuluftklappe"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[4].Value, 1, false)
                {
                    RegisterId = 1109,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[4],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Abluklappe"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[5].Value, 1, false)
                {
                    RegisterId = 1111,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[5],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Raumluftklappe"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[6].Value, 1, false)
                {
                    RegisterId = 1113,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[6],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Mischerventil öffnen"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[7].Value, 1, false)
                {
                    RegisterId = 1115,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[7],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Misttverteller schließen"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[8].Value, 1, false)
                {
                    RegisterId = 1117,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[8],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Pumpe"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[9].Value, 1, false)
                {
                    RegisterId = 1119,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[9],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Bypass"
                });
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[10].Value, 1, false)
                {
                    RegisterId = 1121,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[10],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Frostschutz"
                });
                // Last cut-off control, channel 11 at 1101 + 22 = 1123, seeded from booleaned[11].
                bus_register_abschaltungen.Children.Add(new NumericSettingControl(this.comPort, address, booleaned[11].Value, 1, false)
                {
                    RegisterId = 1123,
                    Min = 0,
                    Max = int.MaxValue,
                    IsInteger = true,
                    DecimalPlaces = 0,
                    Readable = writeableRes[11],
                    Writeable = false,
                    DisplayName = Globals.GetResourceValue("TX") + " " + "Bus-Register Überhitzungsschutz"
                });

                //----------------------------------------------------------- Bus-Register Abschaltungen  ENDE-----------------------------------------------------------
            }
            catch (Exception ex)
            {
                // Any failure in the reads, enum parses, conversions or indexing above lands here.
                // It is logged and not rethrown, so the constructor finishes with whatever
                // controls were added before the failure.
                Lorralor.Core.Logging.Log.Error("TemperaturModulSettings <- init", ex);
            }
        }


        /// <summary>
        /// Splits the twelve TX configuration codes into two flags per channel and performs the
        /// follow-up reads. Code 36 marks a channel readable and reads register 3101 + i into
        /// safeValue. Code 37 marks it writeable and reads an integer starting at 1101 + 2i into
        /// booleanedValue. Any other code leaves both flags false and both values 0. The arrays are
        /// filled in place, and values and all four outputs need at least twelve entries.
        /// </summary>
        private void disableRegisterFromConfiguration(ref DoubleN[] values, ref DoubleN[] safeValue, ref bool[] readableResult, ref bool[] writeableResult, ref DoubleN[] booleanedValue)
        {
            // Fixed count of twelve, matching the twelve-register reads. A shorter values array or
            // output array throws IndexOutOfRangeException from inside this loop.
            for (int i = 0; i < 12; i++)
            {
                // A code cannot equal both 36 and 37, so at most one flag is set per channel.
                // Example: values[2] = 36 gives readableResult[2] = true, safeValue[2] read from
                // register 3103, writeableResult[2] = false and booleanedValue[2] = 0.
                bool readable = values[i].Value == 36;
                bool writeable = values[i].Value == 37;

                readableResult[i] = readable;
                writeableResult[i] = writeable;


                if (readable)
                {
                    // One extra bus request per readable channel. Channel i maps to register 3101
                    // + i, so channel 11 reads 3112, and only the first returned entry is kept.
                    safeValue[i] = this.comPort.ReadRegister((Byte)this.Modul.Address, (ushort)(3101 + i), 1)[0];
                }
                else
                {
                    // Channels not coded 36 get an explicit 0, so each output control always has a
                    // start value even though it is disabled.
                    safeValue[i] = (DoubleN)0;
                }

                if (writeable)
                {
                    // Stride of two per channel: channel 0 reads at 1101, channel 5 at 1111 and
                    // channel 11 at 1123, the same ids the cut-off controls carry.
                    booleanedValue[i] = this.comPort.ReadInteger((Byte)this.Modul.Address, (ushort)(1101 + (i * 2)));
                }
                else
                {
                    // Same zero fallback for channels not coded 37, so every booleaned entry is
                    // set and the cut-off controls have a start value.
                    booleanedValue[i] = (DoubleN)0;
                }
            }
        }

        /// <summary>
        /// Change hook for the TX configuration controls and for registers 9300 and 9999. It calls
        /// AfterChangeFunctionDelegate_safety2 with the constant 1, which stores 1 as Modul.Address
        /// and pushes it to the panel controls. It then pauses 500 ms and rebuilds the whole page
        /// with initDisplay, whose reads then use that address. The registerId argument itself is
        /// not used.
        /// </summary>
        private void AfterChangeFunctionDelegate_safety(ushort registerId)
        {
            this.AfterChangeFunctionDelegate_safety2((ushort)1);
            // Blocks the current thread for 500 ms. Since initDisplay right after it changes WPF
            // panel children, this runs on the controls' own thread, and the page does not respond
            // during the pause.
            Thread.Sleep(500);
            // Full rebuild: every panel is cleared and refilled with new controls, so any
            // reference held to an old control no longer points at what is on screen.
            this.initDisplay();
        }

        /// <summary>
        /// After-change hook for the address control (register 4). It treats its argument as the
        /// new module address, stores it in Modul and copies it to the controls of the listed
        /// panels, so their later reads and writes go to the new address. The cast to byte keeps
        /// only the low eight bits, as in initDisplay.
        /// </summary>
        private void AfterChangeFunctionDelegate_safety2(ushort registerId)
        {
            this.Modul.Address = (UInt16)registerId;

            // Each loop visits every child of one panel as a SettingsControlBase and overwrites
            // its ModulAddress, so the change takes effect without rebuilding the controls.
            foreach (SettingsControlBase nsc in this.generell.Children)
            {
                nsc.ModulAddress = (byte)this.Modul.Address;
            }
            foreach (SettingsControlBase nsc in this.bus_register_sollwerte.Children)
            {
                nsc.ModulAddress = (byte)this.Modul.Address;
            }
            foreach (SettingsControlBase nsc in this.txconfig.Children)
            {
                nsc.ModulAddress = (byte)this.Modul.Address;
            }
            foreach (SettingsControlBase nsc in this.outconfig.Children)
            {
                nsc.ModulAddress = (byte)this.Modul.Address;
            }
            foreach (SettingsControlBase nsc in this.regler_filter.Children)
            {
                nsc.ModulAddress = (byte)this.Modul.Address;
            }
        }

        /// <summary>
        /// Before-change hook for the address control. It allows the change unless
        /// CheckAddresseFunction is set, in which case that delegate decides. It is passed the
        /// address still stored in Modul and the proposed value, which arrives under the name
        /// registerId.
        /// </summary>
        private bool CheckAddresseFunction_generall(ushort registerId)
        {
            bool result = true;

            if (this.CheckAddresseFunction != null)
            {
                // Modul.Address is read before safety2 has run, so the delegate sees the old
                // address alongside the new one and can, for example, reject a value already used
                // by another module.
                result = this.CheckAddresseFunction((ushort)this.Modul.Address, (ushort)registerId);
            }

            return result;
        }

        /// <summary>
        /// Parameterless overload that runs the in-place refresh with 0.
        /// AfterChangeFunctionDelegate does not use its registerId argument.
        /// </summary>
        private void AfterChangeFunctionDelegate_safety()
        {
            this.AfterChangeFunctionDelegate(0);
        }

        /// <summary>
        /// Refreshes the existing controls without rebuilding them. It re-reads the TX block
        /// 2101–2112 and the setpoints 101–112, recomputes scaling and flags, and finds each
        /// control's array index from its RegisterId. Indexes are checked against the array lengths
        /// and missing values are skipped, so an entry that failed leaves its control as it was.
        /// There is no try/catch here, so an exception from a read propagates to the caller.
        /// </summary>
        private void AfterChangeFunctionDelegate(ushort registerId)
        {
            // The two blocks are kept in separate arrays so the configuration codes stay intact
            // for both convert and disableRegisterFromConfiguration, unlike initDisplay, which
            // reuses one variable.
            Lorralor.Assemble.Model.Common.DoubleN[] values = this.comPort.ReadRegister((Byte)this.Modul.Address, 2101, 12);
            Lorralor.Assemble.Model.Common.DoubleN[] unsafeValues = this.comPort.ReadRegister((Byte)this.Modul.Address, 101, 12);


            // Entries may be null when a configuration code had no value; the setpoint loop below
            // checks for that before using them.
            MinMaxDec[] unSafeMinMax = this.convert(values);

            Lorralor.Assemble.Model.Common.DoubleN[] safe = new DoubleN[12];
            Lorralor.Assemble.Model.Common.DoubleN[] booleaned = new DoubleN[12];
            bool[] readableRes = new bool[12];
            bool[] writeableRes = new bool[12];
            // Repeats the per-channel reads of registers 3101 + i and 1101 + 2i for the current
            // codes, so the output and cut-off panels get fresh values and flags.
            this.disableRegisterFromConfiguration(ref values, ref safe, ref readableRes, ref writeableRes, ref booleaned);

            // Setpoint controls: RegisterId 101–112 maps to index 0–11, so 105 gives index 4.
            foreach (NumericSettingControl nsc in bus_register_sollwerte.Children.OfType<NumericSettingControl>())
            {
                int i = nsc.RegisterId - 100 - 1;
                // Skips a control if its index lies past the read, its value is missing, or
                // convert returned null for its code. Otherwise the scaling and access are
                // assigned before SetValue, so the new value is applied under the new divisor and
                // range.
                if (i < unsafeValues.Count() && unsafeValues[i].HasValue && unSafeMinMax[i] != null)
                {
                    nsc.Min = unSafeMinMax[i].Min;
                    nsc.Max = unSafeMinMax[i].Max;
                    nsc.DecimalPlaces = unSafeMinMax[i].DecimalPlaces;
                    nsc.Divisor = unSafeMinMax[i].Divisor;
                    nsc.Writeable = unSafeMinMax[i].Writeable;
                    nsc.Readable = unSafeMinMax[i].Readable;
                    nsc.SetValue(unsafeValues[i]);
                }
            }

            // The cut-off controls have ids 1101 + 2k, so their index is a running counter over
            // the NumericSettingControl children in panel order rather than a RegisterId
            // subtraction. Reordering those controls would pair them with the wrong channels.
            int j = 0;
            foreach (NumericSettingControl nsc in bus_register_abschaltungen.Children.OfType<NumericSettingControl>())
            {
                if (j < booleaned.Count() && booleaned[j].HasValue)
                {
                    // Only Readable is refreshed, from the code-37 flag; these controls stay
                    // non-writeable as set in initDisplay.
                    nsc.Readable = writeableRes[j];
                    nsc.SetValue(booleaned[j]);
                }
                j++;
            }

            foreach (EnumSettingControl nsc in txconfig.Children.OfType<EnumSettingControl>())
            {
                // TX controls: RegisterId 2101–2112 maps to index 0–11, and SetValue receives the
                // raw configuration code rather than a parsed TXConfigTypes.
                int i = nsc.RegisterId - 2100 - 1;
                if (i < values.Count() && values[i].HasValue)
                {
                    nsc.SetValue(values[i]);
                }
            }

            foreach (NumericSettingControl nsc in outconfig.Children.OfType<NumericSettingControl>())
            {
                // Output controls: RegisterId 3101–3112 maps to index 0–11. Both flags follow
                // readableRes as in initDisplay, and the value comes from the fresh per-channel
                // read.
                int i = nsc.RegisterId - 3100 - 1;
                if (i < safe.Count() && safe[i].HasValue && i < readableRes.Count())
                {
                    nsc.Writeable = readableRes[i];
                    nsc.Readable = readableRes[i];
                    nsc.SetValue(safe[i]);
                }
            }

            foreach (NumericSettingControl nsc in regler_filter.Children.OfType<NumericSettingControl>())
            {
                // Filter panel: RegisterId 9101–9112 maps to index 0–11 and gets its writeable
                // flag back. 9100 gives -1, 9300 gives 199 and 9999 gives 898, and all three fall
                // to the else branch.
                int i = nsc.RegisterId - 9100 - 1;
                if (i >= 0 && i < writeableRes.Count())
                {
                    nsc.Writeable = writeableRes[i];
                    nsc.SetValue((Lorralor.Assemble.Model.Common.DoubleN)0);
                }
                else
                {
                    // Every filter control, matched or not, ends at 0, because these registers are
                    // never read back on this page.
                    nsc.SetValue((Lorralor.Assemble.Model.Common.DoubleN)0);
                }


            }
        }

        /// <summary>
        /// Reset hook for the filter registers 9100–9112. After any one of them changes, every
        /// NumericSettingControl in the filter panel, 9300 and 9999 included, is set to 0. Whether
        /// SetValue also writes to the device is decided inside the control.
        /// </summary>
        private void AfterChangeFunctionDelegate_Reset(ushort registerId)
        {
            foreach (NumericSettingControl nsc in regler_filter.Children.OfType<NumericSettingControl>())
            {
                nsc.SetValue((Lorralor.Assemble.Model.Common.DoubleN)0);
            }
        }

        #region Converter

        /// <summary>
        /// Maps each configuration code to a MinMaxDec while keeping positions, so back[i]
        /// describes the channel at values[i]. The result has the same length as the input, with
        /// null for each entry that had no value.
        /// </summary>
        private MinMaxDec[] convert(Lorralor.Assemble.Model.Common.DoubleN[] values)
        {
            MinMaxDec[] back = new MinMaxDec[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                back[i] = this.convert(values[i]);
            }
            return back;
        }

        /// <summary>
        /// Table from one configuration code to the range, decimal places, divisor, sign and access
        /// of the matching setpoint control. It returns null for a null or empty value, and an
        /// object with no fields assigned for a code the switch does not list.
        /// </summary>
        private MinMaxDec convert(Lorralor.Assemble.Model.Common.DoubleN value)
        {
            MinMaxDec back = new MinMaxDec();
            if (value == null || !value.HasValue)
            {
                return null;
            }
            // Casting to int truncates a fractional code toward zero, so 32.7 would select case
            // 32.
            switch ((int)value.Value)
            {
                // Of all the codes here, only 32 and 145 produce a writeable setpoint; every other
                // listed code gives read-only access.
                case 32:
                    back.Min = 0;
                    back.Max = 10;
                    back.DecimalPlaces = 2;
                    back.Divisor = 1000;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = true;
                    break;
                // Same range and scaling as 32 (0–10, two decimals, divisor 1000) but read-only.
                // 144 stands in the same relation to 145 further down.
                case 112:
                    back.Min = 0;
                    back.Max = 10;
                    back.DecimalPlaces = 2;
                    back.Divisor = 1000;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                // Whole numbers from 0 to 100 with divisor 1, and writeable. This is the case from
                // the example above, where code 145 at index 0 shapes setpoint register 101.
                case 145:
                    back.Min = 0;
                    back.Max = 100;
                    back.DecimalPlaces = 0;
                    back.Divisor = 1;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = true;
                    break;
                case 144:
                    back.Min = 0;
                    back.Max = 100;
                    back.DecimalPlaces = 0;
                    back.Divisor = 1;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                // Range 0–1, read-only. This is also the code that makes
                // disableRegisterFromConfiguration read register 3101 + i and enable the output
                // control.
                case 36:
                    back.Min = 0;
                    back.Max = 1;
                    back.DecimalPlaces = 0;
                    back.Divisor = 1;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                // The only entry whose minimum is above zero: 4 to 20, with two decimals and
                // divisor 100.
                case 128:
                    back.Min = 4;
                    back.Max = 20;
                    back.DecimalPlaces = 2;
                    back.Divisor = 100;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                case 40:
                    back.Min = 0;
                    back.Max = int.MaxValue;
                    back.DecimalPlaces = 0;
                    back.Divisor = 1;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                // Codes 33 and 34 share identical settings: -50 to 200, one decimal, divisor 10.
                // They are the only entries with Signed set.
                case 33:
                    back.Min = -50;
                    back.Max = 200;
                    back.DecimalPlaces = 1;
                    back.Divisor = 10;
                    back.Signed = true;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                case 34:
                    back.Min = -50;
                    back.Max = 200;
                    back.DecimalPlaces = 1;
                    back.Divisor = 10;
                    back.Signed = true;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                case 39:
                    back.Min = 0;
                    back.Max = 10000;
                    back.DecimalPlaces = 0;
                    back.Divisor = 1;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
                // Integer from 0 up to int.MaxValue, read-only. This is also the code that makes
                // disableRegisterFromConfiguration read an integer at 1101 + 2i and enable the
                // filter control.
                case 37:
                    back.Min = 0;
                    back.Max = int.MaxValue;
                    back.DecimalPlaces = 0;
                    back.Divisor = 1;
                    back.Signed = false;
                    back.Readable = true;
                    back.Writeable = false;
                    break;
            }
            // A code not listed falls through the switch, and the object comes back with
            // MinMaxDec's default field values rather than null. The null check in
            // AfterChangeFunctionDelegate therefore lets it through.
            return back;
        }

        #endregion

    }
}
