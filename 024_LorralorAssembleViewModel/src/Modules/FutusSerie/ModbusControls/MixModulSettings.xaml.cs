/*
 * Builds and refreshes a settings page for one MixModul that is reached through a
 * FutusModbusComPort. RedrawSetting empties eight panels and refills them with EnumSettingControl
 * and NumericSettingControl rows, reading current device values in register blocks as it goes. The
 * per-channel configuration codes read from 0x0835 onward drive the rest of the page. getMinMaxDec
 * turns each code into range, scaling and access flags, and getAdditionalRegisterInfo turns the
 * first six codes into dual/F/M flags and extra reads. Row callbacks then either reread those
 * blocks and update the existing rows in place (inputValueChanged), point every row at a new slave
 * address (AddressChanged), or rebuild the whole page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Core;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.Common.ModbusSettingsTemplates;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.ViewModel.Common;
using static Lorralor.Assemble.View.Common.ModbusSettingsTemplates.EnumSettingControl;
using static Lorralor.Assemble.View.Common.ModbusSettingsTemplates.NumericSettingControl;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Modules.FutusSerie.ModbusControls
{
    /// <summary>
    /// Interaction logic for MixModulSettings.xaml
    /// </summary>
    public partial class MixModulSettings : UserControl, INotifyPropertyChanged
    {
        #region <Declarations>
        /// <summary>
        /// Gets the module's current address and the requested new one, and returns false to reject
        /// the change. NumericSettingControl_BeforeChangefunction passes the address row's edits
        /// through it.
        /// </summary>
        public delegate bool CheckAddresseDelegate(ushort oldAddress, ushort newAddress);
        /// <summary>
        /// Optional, and set by the owner after construction. While it is null, every address
        /// change is allowed.
        /// </summary>
        public CheckAddresseDelegate CheckAddresseFunction;

        /// <summary>
        /// The one port shared by every row on the page and by every register read in this class.
        /// </summary>
        private FutusModbusComPort ComPort;
        /// <summary>
        /// Backing field for Test. The only assignment shown here is the literal set in the
        /// constructor.
        /// </summary>
        private string _Test;
        /// <summary>
        /// Holds the constructor argument cast to MixModul. AddressChanged writes its Address, and
        /// every read and row takes its slave address from there.
        /// </summary>
        private MixModul _Modul;

        /// <summary>
        /// PropertyChanged event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Plain property with no change notification. Because DataContext is this control, XAML
        /// bindings can reach it.
        /// </summary>
        public string Test
        {
            get { return _Test; }
            set { _Test = value; }
        }

        /// <summary>
        /// Only this class can replace the module. Outside code can still change the module's own
        /// members through the reference.
        /// </summary>
        public MixModul Modul
        {
            get { return _Modul; }
            private set { _Modul = value; }
        }

        /// <summary>
        /// Throws InvalidCastException if modul is not a MixModul, because the cast runs before the
        /// try block in RedrawSetting. All device reads for the first draw happen synchronously
        /// inside this constructor.
        /// </summary>
        public MixModulSettings(ModulBase modul, FutusModbusComPort comPort)
        {
            // Must run first: it creates the named panels (PoINFO, Po0101 and so on) that
            // RedrawSetting clears and fills.
            this.InitializeComponent();
            ComPort = comPort;
            this.Modul = (MixModul)modul;
            this.Test = "SelberTest";
            // Sets DataContext before the panels are filled, so bindings in the XAML resolve
            // against this control's own properties.
            this.DataContext = this;
            // Needs ComPort and Modul to be assigned already, because it reads registers at
            // Modul.Address through ComPort.
            RedrawSetting();
        }

        /// <summary>
        /// Raises PropertyChanged for the given name, if anyone has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Rebuilds every panel from scratch: it clears each one, adds a PinSettingControl first,
        /// then adds rows in a fixed order. Later code relies on that order: inputValueChanged
        /// matches Po0100 rows to channels by position, and it matches the other panels by
        /// RegisterId.
        /// </summary>
        private void RedrawSetting()
        {
            // A single try covers the whole rebuild. The first failing read, parse or conversion
            // stops it, so the panels filled before that point keep their rows and the later ones
            // hold only their PinSettingControl.
            try
            {
                // All eight panels are cleared first, so calling this again replaces the rows
                // instead of adding duplicates.
                PoINFO.Children.Clear();
                PoAnaData.Children.Clear();
                PoAnaDiag.Children.Clear();
                PoIODiag.Children.Clear();
                Po0101.Children.Clear();
                Po0100.Children.Clear();
                Po0200.Children.Clear();
                Po1100.Children.Clear();

                // Every panel gets a PinSettingControl as its first child. The
                // OfType<NumericSettingControl>/OfType<EnumSettingControl> loops in
                // inputValueChanged skip it.
                PoINFO.Children.Add(new PinSettingControl());
                PoAnaData.Children.Add(new PinSettingControl());
                PoAnaDiag.Children.Add(new PinSettingControl());
                PoIODiag.Children.Add(new PinSettingControl());
                Po0101.Children.Add(new PinSettingControl());
                Po0100.Children.Add(new PinSettingControl());
                Po0200.Children.Add(new PinSettingControl());
                Po1100.Children.Add(new PinSettingControl());

                // The cast keeps only the low eight bits of the address. This value is captured
                // once for every row built here, and AddressChanged later pushes any new address
                // to the rows.
                byte address = (byte)this.Modul.Address;


                // The stored baud rate is divided by 100 before parsing. For example 9600 becomes
                // "96", which Enum.Parse takes as a member name or, for a digit string, as a
                // numeric value. If the setting is missing, the default int.MinValue produces a
                // negative digit string instead.
                var baud = (FutusModbusComPort.SupportedBaudrates)Enum.Parse(typeof(FutusModbusComPort.SupportedBaudrates), (ComPort.ConnectInfo.GetIntSetting(Model.Communication.Interfaces.InterfaceSettingIndex.Baudrate, int.MinValue) / 100).ToString(), true);
                // Parity comes from the connection settings as text and is parsed
                // case-insensitively into System.IO.Ports.Parity. Text that matches no member
                // throws, which aborts the rebuild.
                var parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), ComPort.ConnectInfo.GetStringSetting(Model.Communication.Interfaces.InterfaceSettingIndex.Parity), true);

                // The module type row shows the model's DisplayName and uses the FutusModulType
                // enum value as its raw register value. No register is read for it.
                PoINFO.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0001,
                    SelectedValue = Modul.DisplayName,
                    RawValue = (ushort)Modul.FutusModulType,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ModulType")});
                // The firmware text with every "v" removed must be a plain UInt16: "v12" gives 12.
                // Text such as "v1.2" throws a FormatException, which ends the rebuild before the
                // later rows are added.
                PoINFO.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0002,
                    SelectedValue = Modul.Firmware,
                    RawValue = Convert.ToUInt16(Modul.Firmware.Replace("v", string.Empty)),
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_Firmware") });
                // The device type row is a fixed text/raw pair and is not read from the device.
                PoINFO.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0003,
                    SelectedValue = "SLAVE",
                    RawValue = 0x0001,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_DeviceType") });

                // The address row is the only INFO row with both hooks. BeforeChangeFunction can
                // veto an edit through CheckAddresseFunction, and AfterChangeFunction retargets
                // every row to the accepted address. The row's range comes from the model's
                // MinAddress/MaxAddress.
                PoINFO.Children.Add(new NumericSettingControl(ComPort, address)
                {
                    RegisterId = 0x0004,
                    SelectedValue = Modul.Address,
                    RawValue = (ushort)Modul.Address,
                    BeforeChangeFunction= NumericSettingControl_BeforeChangefunction,
                    AfterChangeFunction = AddressChanged,
                    Min = Modul.MinAddress,
                    Max = Modul.MaxAddress,
                    DecimalPlaces = 0,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_Address") });
                // Baud rate and parity show the values parsed from the local connection settings
                // above, not values read from the module.
                PoINFO.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0005,
                    SelectedValue = baud,
                    EnumType = PossibleEnumTypes.Baudrate_FutusGE56,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_Baudrate") });
                PoINFO.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0006,
                    SelectedValue = parity,
                    EnumType = PossibleEnumTypes.Parity_FutusGE56,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_Parity") });
                // Reads two consecutive registers, 0x0007 and 0x0008, in one request. minMax[0]
                // belongs to 0x0007 and minMax[1] to 0x0008.
                var minMax = ComPort.ReadRegister(address, 0x0007, 0x0002);
                // The fourth constructor argument is the scale factor, the same one that
                // inputValueChanged later resets through Divisor. This row uses 0.01, and the
                // response-time row below uses 10.
                PoINFO.Children.Add(new NumericSettingControl(ComPort, address, minMax[0].Value, 0.01)
                {
                    RegisterId = 0x0007,
                    IncrementStep = 100,
                    Min = 400,
                    Max = 2000,
                    DecimalPlaces = 0,
                    Readable=true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_Idletime") });
                // Uses a scale of 10 with one decimal place, so its range starts at 0.1 instead of
                // 0.
                PoINFO.Children.Add(new NumericSettingControl(ComPort, address, minMax[1].Value, 10)
                {
                    RegisterId = 0x0008,
                    Min = 0.1,
                    Max = 6000,
                    DecimalPlaces = 1,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_Responsetime") });

                // Count 0x000D is 13 registers, so minMax[0..12] belong to RegisterId
                // 0x000A..0x0016 in order. Each row below takes the entry whose index is its
                // RegisterId minus 0x000A.
                minMax = ComPort.ReadRegister(address, 0x000A, 0x000D); //index 10-22
                // The raw register value is turned into text and parsed as a CpuPIDPortModesUI. If
                // the value does not fit the enum's type, the parse throws and the rebuild stops.
                PoAnaData.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x000A, //10
                    SelectedValue = (CpuPIDPortModesUI)Enum.Parse(typeof(CpuPIDPortModesUI), minMax[0].Value.ToString()),
                    EnumType = PossibleEnumTypes.CpuPidPortModeUI_FutusGE56,
                    Readable = true,
                    Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_ChannelMode")
                });
                // The fifth argument true and Signed = true mark these signed rows. They use scale
                // 100 and two decimal places within the full signed 16-bit range.
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[1].Value, 100, true) {
                    RegisterId = 0x000B,
                    Signed = true,
                    Min = -32768, Max = 32767, DecimalPlaces = 2,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_MeasuringRangeStart")
                });

                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[2].Value, 100, true)
                {
                    RegisterId = 0x000C,
                    Signed=true,
                    Min = -32768, Max = 32767, DecimalPlaces = 2,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_MeasuringRangeEnd")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[3].Value, 100, true)
                {
                    RegisterId = 0x000D,
                    Signed = true,
                    Min = -32768, Max = 32767, DecimalPlaces = 2,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_NSVMeasuringRangeStart")
                });
                // Temperature-style rows use scale 10 with one decimal place and a range of -50 to
                // 250.
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[4].Value, 10, true)
                {
                    RegisterId = 0x000E,
                    Signed = true,
                    Min = -50, Max = 250, DecimalPlaces = 1,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_NSVMeasuringRangeEnd")
                });
                // Unsigned rows with scale 1 and no decimals. The cascade rows below limit their
                // values to 0 or 1.
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[5].Value, 1)
                {
                    RegisterId = 0x000F,
                    Min = 0, Max = 100, DecimalPlaces = 0,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_OutputLimit")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[6].Value, 1)
                {
                    RegisterId = 0x0010,
                    Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_OutputCascadeNext")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[7].Value, 1)
                {
                    RegisterId = 0x0011,
                    Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_OutputCascadePrevious")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[8].Value, 1)
                {
                    RegisterId = 0x0012,
                    Min = 0, Max = 100, DecimalPlaces = 0,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_OutputLimitMinimum")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[9].Value, 1)
                {
                    RegisterId = 0x0013,
                    Min = 0, Max = 100, DecimalPlaces = 0,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_OutputLimitMaximum")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[10].Value, 10, true)
                {
                    RegisterId = 0x0014,
                    Signed = true, 
                    Min = -50, Max = 250, DecimalPlaces = 1,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_StandbyTemperature")
                });
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[11].Value, 10, true)
                {
                    RegisterId = 0x0015,
                    Signed = true,
                    Min = -50,Max = 250, DecimalPlaces = 1,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_StopTemperature")
                });
                // The last entry of the 13-register block uses scale 1000 with three decimals, so
                // its smallest allowed value is 0.001.
                PoAnaData.Children.Add(new NumericSettingControl(ComPort, address, minMax[12].Value, 1000)
                {
                    RegisterId = 0x0016,
                    Min = 0.001,  Max = 5, DecimalPlaces = 3,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_ControllingObservationPeriode")
                });


                // Nine channel configuration codes, 0x0835..0x083D. This array feeds three things:
                // the nine PoAnaDiag rows, getAdditionalRegisterInfo (first six entries) and
                // redrawReadingOutValues (all nine). Those last two must run before minMax is
                // reassigned at 0x0065.
                minMax = ComPort.ReadRegister(address, 0x0835, 0x0009);
                // Every configuration row calls EnumSettingControl_AfterChangeFunction. Changing a
                // channel's mode therefore rereads the blocks and reshapes the dependent rows in
                // Po0101, Po0100, Po0200, PoIODiag and Po1100.
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address) {
                    RegisterId = 0x0835,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(1)",
                    SelectedValue = (AXConfigTypes)Enum.Parse(typeof(AXConfigTypes),minMax[0].Value.ToString()),
                    EnumType = PossibleEnumTypes.AXConfig_FutusMix_FC,
                    AfterChangeFunction=EnumSettingControl_AfterChangeFunction

                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0836,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(2)",
                    SelectedValue = (AXConfigTypes)Enum.Parse(typeof(AXConfigTypes), minMax[1].Value.ToString()),
                    EnumType = PossibleEnumTypes.AXConfig2_FutusMix_FC,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0837,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(3)",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), minMax[2].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfig_FutusMix_FC,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0838,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(4)",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), minMax[3].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfig_FutusMix_FC,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x0839,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(5)",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), minMax[4].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfig_FutusMix_FC,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x083A,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(6)",
                    SelectedValue = (TXConfigTypes)Enum.Parse(typeof(TXConfigTypes), minMax[5].Value.ToString()),
                    EnumType = PossibleEnumTypes.TXConfig_FutusMix_FC,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                // Rows seven to nine parse their codes as RXConfigTypes but each gets its own
                // EnumType list. The first two rows use AXConfig lists and rows three to six use
                // TXConfig lists.
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x083B,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(Verbindungsfehler)",
                    SelectedValue = (RXConfigTypes)Enum.Parse(typeof(RXConfigTypes), minMax[6].Value.ToString()),
                    EnumType = PossibleEnumTypes.RXConfig_FutusMix_FC,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x083C,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(RTC-Fehler)",
                    SelectedValue = (RXConfigTypes)Enum.Parse(typeof(RXConfigTypes), minMax[7].Value.ToString()),
                    EnumType = PossibleEnumTypes.RXConfig_FutusMix_FC2,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });
                PoAnaDiag.Children.Add(new EnumSettingControl(ComPort, address)
                {
                    RegisterId = 0x083D,
                    Readable = true, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(Systemfehler)",
                    SelectedValue = (RXConfigTypes)Enum.Parse(typeof(RXConfigTypes), minMax[8].Value.ToString()),
                    EnumType = PossibleEnumTypes.RXConfig_FutusMix_FC3,
                    AfterChangeFunction = EnumSettingControl_AfterChangeFunction
                });

                // One slot per channel, for channels 1 to 6. getAdditionalRegisterInfo fills each
                // array at index i from configuration code i.
                DoubleN[] mdReg2 = new DoubleN[6];
                DoubleN[] minMax2 = new DoubleN[6];
                bool[] hasDsw = new bool[6];
                bool[] hasFsw = new bool[6];
                bool[] hasMsw = new bool[6];

                // Still gets the 0x0835 block here. Channel flags come from codes 36, 37 and 40,
                // and extra reads happen only for channels with those codes.
                getAdditionalRegisterInfo(minMax,ref mdReg2, ref hasDsw, ref hasFsw, ref hasMsw, ref minMax2);


                // One row per dual channel, at 0x0C1D + channel index. The row can be read or
                // written only when that channel's code is 36. Otherwise its value is the
                // placeholder 0.
                PoIODiag.Children.Add(new NumericSettingControl(this.ComPort, address, mdReg2[0].Value, 1) {
                    RegisterId = 0x0C1D, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = hasDsw[0], Writeable = hasDsw[0],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(1)"
                });
                PoIODiag.Children.Add(new NumericSettingControl(this.ComPort, address, mdReg2[1].Value, 1){
                    RegisterId = 0x0C1E, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = hasDsw[1], Writeable = hasDsw[1],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(2)"
                });
                PoIODiag.Children.Add(new NumericSettingControl(this.ComPort, address, mdReg2[2].Value, 1){
                    RegisterId = 0x0C1F, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = hasDsw[2], Writeable = hasDsw[2],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(3)"
                });
                PoIODiag.Children.Add(new NumericSettingControl(this.ComPort, address, mdReg2[3].Value, 1) {
                    RegisterId = 0x0C20, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = hasDsw[3], Writeable = hasDsw[3],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(4)"
                });
                PoIODiag.Children.Add(new NumericSettingControl(this.ComPort, address, mdReg2[4].Value, 1) {
                    RegisterId = 0x0C21, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = hasDsw[4], Writeable = hasDsw[4],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(5)"
                });
                PoIODiag.Children.Add(new NumericSettingControl(this.ComPort, address, mdReg2[5].Value, 1) {
                    RegisterId = 0x0C22, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = hasDsw[5], Writeable = hasDsw[5],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(6)"
                });

                // Rows 0x238D..0x2392 are one per channel. They are never read, start at 0, and
                // become writable only for channels whose code is 37 or 40. In inputValueChanged
                // each maps back to a channel through RegisterId - 0x238D.
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x238D, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = hasFsw[0]||hasMsw[0],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(1)",
                    AfterChangeFunction = AfterChangeBlink
                });
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x238E, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = hasFsw[1] || hasMsw[1],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(2)",
                    AfterChangeFunction = AfterChangeBlink
                });
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x238F, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = hasFsw[2] || hasMsw[2],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(3)",
                    AfterChangeFunction = AfterChangeBlink
                });
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x2390, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = hasFsw[3] || hasMsw[3],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(4)",
                    AfterChangeFunction = AfterChangeBlink
                });
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x2391, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = hasFsw[4] || hasMsw[4],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(5)",
                    AfterChangeFunction = AfterChangeBlink
                });
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x2392, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = hasFsw[5] || hasMsw[5],
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(6)",
                    AfterChangeFunction = AfterChangeBlink
                });

                // 0x238C sits one below the per-channel range, so inputValueChanged computes index
                // -1 for it and only resets it to 0.
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x238C, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_enableBlinking") +"(1)",
                    AfterChangeFunction = AfterChangeBlink
                });

                // Writing this row runs AnalogWriteFunction, which changes the module address and
                // rebuilds the whole page.
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x2454, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = true,
                    DisplayName=Globals.GetResourceValue("Modbus_FutusGE56_FC_enableFilter"),
                    AfterChangeFunction = AnalogWriteFunction
                });

                // Also rebuilds the page after a write. Its index in inputValueChanged (0x270F -
                // 0x238D) is past the six channels, so there it is only reset to 0.
                Po1100.Children.Add(new NumericSettingControl(this.ComPort, address, 0, 1) {
                    RegisterId = 0x270F, Min = 0, Max = 1, DecimalPlaces = 0,
                    Readable = false, Writeable = true,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_RightBlinkingTime"),
                    LineMargin = new Thickness(10,15,0,2.5),
                    AfterChangeFunction = AnalogWriteFunction
                });


                // Builds one MinMaxDec per configuration code. An entry is null where the read
                // returned no value.
                var mdReg = redrawReadingOutValues(minMax);

                // Reassigns minMax to the nine channel values 0x0065..0x006D. Entry i lines up
                // with configuration code i, so mdReg[i] describes minMax[i].
                minMax = ComPort.ReadRegister(address, 0x0065, 0x0009);
                // Range, scale, sign and access for each value row come entirely from its
                // channel's code. For example, code 112 gives 0–10 with scale 1000, two decimals
                // and read-only access.
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[0].Value, mdReg[0].Divisor, mdReg[0].Signed) {
                    RegisterId = 0x0065,
                    Signed = mdReg[0].Signed,
                    Min = mdReg[0].Min,
                    Max = mdReg[0].Max,
                    DecimalPlaces = mdReg[0].DecimalPlaces,
                    Readable = mdReg[0].Readable,
                    Writeable = mdReg[0].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode")+"(1)"
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[1].Value, mdReg[1].Divisor, mdReg[1].Signed) {
                    RegisterId = 0x0066,
                    Signed = mdReg[1].Signed,
                    Min = mdReg[1].Min,
                    Max = mdReg[1].Max,
                    DecimalPlaces = mdReg[1].DecimalPlaces,
                    Readable = mdReg[1].Readable,
                    Writeable = mdReg[1].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(2)"
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[2].Value, mdReg[2].Divisor, mdReg[2].Signed) {
                    RegisterId = 0x0067,
                    Signed = mdReg[2].Signed,
                    Min = mdReg[2].Min,
                    Max = mdReg[2].Max,
                    DecimalPlaces = mdReg[2].DecimalPlaces,
                    Readable = mdReg[2].Readable,
                    Writeable = mdReg[2].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(3)"
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[3].Value, mdReg[3].Divisor, mdReg[3].Signed) {
                    RegisterId = 0x0068,
                    Signed = mdReg[3].Signed,
                    Min = mdReg[3].Min,
                    Max = mdReg[3].Max,
                    DecimalPlaces = mdReg[3].DecimalPlaces,
                    Readable = mdReg[3].Readable,
                    Writeable = mdReg[3].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(4)"
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[4].Value, mdReg[4].Divisor, mdReg[4].Signed) {
                    RegisterId = 0x0069,
                    Signed = mdReg[4].Signed,
                    Min = mdReg[4].Min,
                    Max = mdReg[4].Max,
                    DecimalPlaces = mdReg[4].DecimalPlaces,
                    Readable = mdReg[4].Readable,
                    Writeable = mdReg[4].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(5)"
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[5].Value, mdReg[5].Divisor, mdReg[5].Signed) {
                    RegisterId = 0x006A,
                    Signed = mdReg[5].Signed,
                    Min = mdReg[5].Min,
                    Max = mdReg[5].Max,
                    DecimalPlaces = mdReg[5].DecimalPlaces,
                    Readable = mdReg[5].Readable,
                    Writeable = mdReg[5].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") +"(6)"
                });
                // Rows seven to nine call inputValueChanged after a write, which rereads the
                // blocks and refreshes the dependent rows.
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[6].Value, mdReg[6].Divisor, mdReg[6].Signed) {
                    RegisterId = 0x006B,
                    Signed = mdReg[6].Signed,
                    Min = mdReg[6].Min,
                    Max = mdReg[6].Max,
                    DecimalPlaces = mdReg[6].DecimalPlaces,
                    Readable = mdReg[6].Readable,
                    Writeable = mdReg[6].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(Verbindungsfehler)",
                    AfterChangeFunction= inputValueChanged
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[7].Value, mdReg[7].Divisor, mdReg[7].Signed) {
                    RegisterId = 0x006C,
                    Signed = mdReg[7].Signed,
                    Min = mdReg[7].Min,
                    Max = mdReg[7].Max,
                    DecimalPlaces = mdReg[7].DecimalPlaces,
                    Readable = mdReg[7].Readable,
                    Writeable = mdReg[7].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(RTC-Fehler)",
                    AfterChangeFunction = inputValueChanged
                });
                Po0101.Children.Add(new NumericSettingControl(ComPort, address, minMax[8].Value, mdReg[8].Divisor, mdReg[8].Signed) {
                    RegisterId = 0x006D,
                    Signed = mdReg[8].Signed,
                    Min = mdReg[8].Min,
                    Max = mdReg[8].Max,
                    DecimalPlaces = mdReg[8].DecimalPlaces,
                    Readable = mdReg[8].Readable,
                    Writeable = mdReg[8].Writeable,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(Systemfehler)",
                    AfterChangeFunction = inputValueChanged
                });


                // Counter rows at 0x044D, 0x044F … 0x0457 are two registers apart, matching the i
                // * 2 stride in getAdditionalRegisterInfo. They are readable only for channels
                // with code 37 or 40 and are never writable.
                Po0100.Children.Add(new NumericSettingControl(ComPort, address, minMax2[0].Value, 1, false) {
                    RegisterId = 0x044D, 
                    Min = 0, Max = int.MaxValue,IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasFsw[0] || hasMsw[0], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(1)",
                });


                Po0100.Children.Add(new NumericSettingControl(ComPort, address, minMax2[1].Value, 1, false) {
                    RegisterId = 0x044F, 
                    Min = 0, Max = int.MaxValue, IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasFsw[1] || hasMsw[1], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(2)",
                });


                Po0100.Children.Add(new NumericSettingControl(ComPort, address, minMax2[2].Value, 1, false) {
                    RegisterId = 0x0451, 
                    Min = 0, Max = int.MaxValue,IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasFsw[2] || hasMsw[2], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(3)",
                });


                Po0100.Children.Add(new NumericSettingControl(ComPort, address, minMax2[3].Value, 1, false) {
                    RegisterId = 0x0453, 
                    Min = 0, Max = int.MaxValue,IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasFsw[3] || hasMsw[3], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(4)",
                });

                Po0100.Children.Add(new NumericSettingControl(ComPort, address, minMax2[4].Value, 1, false) {
                    RegisterId = 0x0455, 
                    Min = 0, Max = int.MaxValue,IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasFsw[4] || hasMsw[4], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(5)",
                });
                Po0100.Children.Add(new NumericSettingControl(ComPort, address, minMax2[5].Value, 1, false) {
                    RegisterId = 0x0457, 
                    Min = 0, Max = int.MaxValue,IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasFsw[5] || hasMsw[5], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ChannelMode") + "(6)",
                });

                // At this point minMax holds the 0x0065 block, so this row shows channel 1's value
                // and is readable only when channel 1 has code 40.
                Po0200.Children.Add(new NumericSettingControl(ComPort, address, minMax[0].Value, 1, false) {
                    RegisterId = 0x0065, 
                    Min = 0, Max = int.MaxValue,
                    DecimalPlaces = 0,
                    Readable = hasMsw[0], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ReadChannelValue"),
                });

                // Reuses channel 1's counter from minMax2[0], which getAdditionalRegisterInfo read
                // from 0x044D.
                Po0200.Children.Add(new NumericSettingControl(ComPort, address, minMax2[0].Value, 1, false) {
                    RegisterId = 0x044D, 
                    Min = 0, Max = int.MaxValue,IsInteger=true,
                    DecimalPlaces = 0,
                    Readable = hasMsw[0], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusGE56_FC_ReadChannelValue") + " " + Globals.GetResourceValue("Modbus_FutusMix_FC_MSW1"),
                });

                // Both stay 0 unless channel 1 has code 40, so the two rows below show 0 and are
                // not readable otherwise.
                DoubleN fval = (DoubleN)0;
                DoubleN mval = (DoubleN)0;

                // Both extra reads happen only for channel 1, and only in this case.
                if (hasMsw[0])
                {
                    fval = ComPort.ReadRegister(address, 0x00C9, 0x0001)[0]; // FSW1
                    mval = ComPort.ReadInteger(address, 0x04B1); // MSW1
                }

                // The two rows show the values read just above and depend on channel 1 alone.
                Po0200.Children.Add(new NumericSettingControl(ComPort, address, fval.Value, 1, false) {
                    RegisterId = 0x00C9,
                    Min = 0, Max = int.MaxValue, DecimalPlaces = 0,
                    Readable = hasMsw[0], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_FSW1")
                });
                Po0200.Children.Add(new NumericSettingControl(ComPort, address, mval.Value, 1, false)
                {
                    RegisterId = 0x04B1,
                    Min = 0, Max = int.MaxValue, IsInteger = true, DecimalPlaces = 0,
                    Readable = hasMsw[0], Writeable = false,
                    DisplayName = Globals.GetResourceValue("Modbus_FutusMix_FC_FSW1") + " " + Globals.GetResourceValue("Modbus_FutusMix_FC_MSW1")
                });
            }
            catch (Exception ex)
            {
                // Logs the failure and returns, leaving the panels in whatever partly filled state
                // they reached.
                Log.Error("Error in RedrawSeting" , ex);
            }
        }

        /// <summary>
        /// Works only on the first six entries of minMax, so that array needs at least six
        /// elements. The output arrays need six slots and are filled index by index: flags, the
        /// dual value and the counter value for each channel.
        /// </summary>
        private void getAdditionalRegisterInfo(DoubleN[] minMax, ref DoubleN[] mdReg2, ref bool[] hasDsw, ref bool[] hasFsw, ref bool[] hasMsw, ref DoubleN[] minMax2)
        {
            // For example, minMax[2] == 37 sets hasFsw[2] and reads the counter at 0x044D + 4 =
            // 0x0451. mdReg2[2] stays 0 because the code is not 36.
            for(int i = 0; i < 6; i++)
            {
                // Compares the exact value, so each channel sets at most one of the three flags.
                bool isDual = minMax[i].Value == 36;
                bool isFcontact = minMax[i].Value == 37;
                bool isMcontact = minMax[i].Value == 40;
               
                hasDsw[i] = isDual;
                hasFsw[i] = isFcontact;
                hasMsw[i] = isMcontact;

                // One Modbus read per dual channel, taking the single register at 0x0C1D + i.
                if (isDual) mdReg2[i] = ComPort.ReadRegister((byte)this.Modul.Address, (ushort)(0x0C1D + i), 1)[0];
                else
                    mdReg2[i] = (DoubleN)0;

                // F and M channels both read the counter at 0x044D + 2i through ReadInteger. Every
                // other channel gets 0.
                if (isFcontact|isMcontact)
                    minMax2[i] = ComPort.ReadInteger((byte)this.Modul.Address, (ushort)(0x044D + i * 0x0002));
                else minMax2[i] = (DoubleN)0;
            }
        }

        /// <summary>
        /// Sets the module address to 1, blocks the calling thread for 500 ms, and then rebuilds
        /// every panel with fresh reads from address 1. The incoming value is not used.
        /// </summary>
        private void AnalogWriteFunction(ushort arg)
        {
            // Besides storing 1 in Modul.Address, this retargets the existing rows before they are
            // discarded.
            AddressChanged(1);
            // Runs on the thread that raised the callback, so that thread does nothing else for
            // half a second.
            System.Threading.Thread.Sleep(500);
            RedrawSetting();
        }

        /// <summary>
        /// Receives the accepted address from the address row's AfterChangeFunction. Every child of
        /// the six panels listed here is cast to SettingsControlBase and given the new address.
        /// </summary>
        private void AddressChanged(ushort arg)
        {
            // Updates the model first. Each row then gets the truncated byte form, which is the
            // same form RedrawSetting used.
            Modul.Address = arg;
            foreach (var ctl in PoINFO.Children)
                ((SettingsControlBase)ctl).ModulAddress = (byte)Modul.Address;
            foreach (var ctl in PoAnaData.Children)
                ((SettingsControlBase)ctl).ModulAddress = (byte)Modul.Address;
            foreach (var ctl in Po0101.Children)
                ((SettingsControlBase)ctl).ModulAddress = (byte)Modul.Address;
            foreach (var ctl in PoAnaDiag.Children)
                ((SettingsControlBase)ctl).ModulAddress = (byte)Modul.Address;
            foreach (var ctl in PoIODiag.Children)
                ((SettingsControlBase)ctl).ModulAddress = (byte)Modul.Address;
            foreach (var ctl in Po1100.Children)
                ((SettingsControlBase)ctl).ModulAddress = (byte)Modul.Address;
        }

        /// <summary>
        /// Returns the checker's verdict on the current-to-new address change. With no checker set,
        /// every change is accepted.
        /// </summary>
        private bool NumericSettingControl_BeforeChangefunction(ushort arg)
        {
            // Passes the model's current address as the old value, before AddressChanged has
            // replaced it.
            if (this.CheckAddresseFunction != null)
                return this.CheckAddresseFunction((ushort)this.Modul.Address, arg);
            return true;
        }

        /// <summary>
        /// Adapter that lets the parameterless enum callback reuse inputValueChanged. The 0 it
        /// passes is not used there.
        /// </summary>
        private void EnumSettingControl_AfterChangeFunction()
        {
            inputValueChanged(0);
        }

        /// <summary>
        /// Rereads the configuration block and the value block, works out MinMaxDec and channel
        /// flags again, and updates the existing rows in place instead of rebuilding them. Rows are
        /// matched by RegisterId offset or, in Po0100, by position.
        /// </summary>
        private void inputValueChanged(ushort arg)
        {
            // Both reads use the module's current address, so they still work after an address
            // change.
            var pidconfigA = ComPort.ReadRegister((byte)this.Modul.Address, 0x0835, 0x0009);
            var minmax = ComPort.ReadRegister((byte)this.Modul.Address, 0x0065, 0x0009);

            // Can hold null entries for missing codes, so the Po0101 loop checks for null before
            // using an entry.
            var mdReg = redrawReadingOutValues(pidconfigA);

            var dswData = new DoubleN[6];
            var counterData = new DoubleN[6];
            var hasDsw = new bool[6];
            var hasFsw = new bool[6];
            var hasMsw = new bool[6];

            // Repeats the per-channel reads from RedrawSetting, so a change in channel mode also
            // refreshes the dual values and counter values.
            getAdditionalRegisterInfo(pidconfigA, ref dswData, ref hasDsw, ref hasFsw, ref hasMsw, ref counterData);

            // OfType skips the PinSettingControl and any child of another type.
            foreach (var ctl in Po0101.Children.OfType<NumericSettingControl>())
            {
                // Maps 0x0065..0x006D to indices 0..8. For example, 0x006B - 0x0064 - 1 = 6.
                var idx = ctl.RegisterId - 0x0064 - 1;
                // Rows whose value read came back empty, or whose code gave no MinMaxDec, keep
                // their old settings and value.
                if (idx< minmax.Count() && minmax[idx].HasValue && mdReg[idx] != null)
                {
                    ctl.Min = mdReg[idx].Min;
                    ctl.Max = mdReg[idx].Max;
                    ctl.DecimalPlaces = mdReg[idx].DecimalPlaces;
                    ctl.Divisor = mdReg[idx].Divisor;

                    ctl.Writeable = mdReg[idx].Writeable;
                    ctl.Readable = mdReg[idx].Readable;

                    // Sets the value only after the divisor and range are updated, so it uses the
                    // new scaling.
                    ctl.SetValue(minmax[idx]);
                } 
            }

            // Po0100 rows hold no channel index, so the position counter v relies on RedrawSetting
            // having added them in channel order 1 to 6.
            int v = 0;
            // v goes up for every row, including skipped ones, so a missing value does not shift
            // the rows that follow.
            foreach (var ctl in Po0100.Children.OfType<NumericSettingControl>())
            {
                if (v<counterData.Count() && counterData[v].HasValue)
                {
                    ctl.Readable = hasFsw[v] || hasMsw[v];
                    ctl.SetValue(counterData[v]);
                }
                    
                v++;
            }

            // All Po0200 rows follow channel 1's code-40 flag and are reset to 0 instead of being
            // reread.
            foreach (var ctl in Po0200.Children.OfType<NumericSettingControl>())
            {
                ctl.Readable = hasMsw[0];
                ctl.SetValue((DoubleN)0);
            }

            // Maps 0x0835..0x083D to indices 0..8 of the freshly read configuration block.
            foreach (var ctl in PoAnaDiag.Children.OfType<EnumSettingControl>())
            {
                // For example, 0x0839 - 0x0834 - 1 = 4, which is channel 5's code.
                var idx = ctl.RegisterId - 0x0834 - 1;
                if (idx < pidconfigA.Count() && pidconfigA[idx].HasValue)
                {
                    ctl.SetValue(pidconfigA[idx]);
                }
            }

            // Maps 0x0C1D..0x0C22 to channels 0..5. Dual channels get their reread value, and
            // every other channel gets 0 with access turned off.
            foreach (var ctl in PoIODiag.Children.OfType<NumericSettingControl>())
            {
                // Each row's index comes from its own RegisterId, so the panel's order does not
                // matter here.
                var idx = ctl.RegisterId - 0x0C1C - 1;
                if (idx < dswData.Count() && dswData[idx].HasValue && idx < hasDsw.Count())
                {
                    ctl.Writeable = hasDsw[idx];
                    ctl.Readable = hasDsw[idx];
                    ctl.SetValue(dswData[idx]);
                }
            }

            // Every Po1100 row is reset to 0. Only the six per-channel rows also have their write
            // access recalculated.
            foreach (var ctl in Po1100.Children.OfType<NumericSettingControl>())
            {
                // 0x238D..0x2392 give 0..5. 0x238C gives -1, and 0x2454 and 0x270F give values
                // above 5, so all three take the else branch.
                var idx = ctl.RegisterId - 0x238C - 1;
                if (idx >= 0 && idx < hasFsw.Count() && idx < hasMsw.Count())
                {
                    ctl.Writeable = hasFsw[idx] || hasMsw[idx];
                    ctl.SetValue((DoubleN)0);
                }
                else
                {
                    ctl.SetValue((DoubleN)0);
                }
            }
        }


        /// <summary>
        /// After any blink-related write, every Po1100 row goes back to 0, including the row just
        /// written. The argument is not used.
        /// </summary>
        private void AfterChangeBlink(ushort e)
        {
            foreach (var ctl in Po1100.Children.OfType<NumericSettingControl>())
            {
                ctl.SetValue((DoubleN)0);
            }
        }

        /// <summary>
        /// Returns an array with exactly one entry per input and the same indices, so callers can
        /// index both arrays with the same i.
        /// </summary>
        private MinMaxDec[] redrawReadingOutValues(DoubleN[] registerValues)
        {
            var mdReg = new MinMaxDec[registerValues.Length];
            for (int i = 0; i < registerValues.Length; i++)
            {
                mdReg[i] = getMinMaxDec(registerValues[i]);
            }
            return mdReg;
        }

        /// <summary>
        /// Returns null for a missing value. Otherwise it returns a MinMaxDec built from the
        /// channel code. Codes with no case and 10 or above keep whatever defaults MinMaxDec has.
        /// </summary>
        private MinMaxDec getMinMaxDec(DoubleN dbl)
        {
            var mm = new MinMaxDec();

            // The new MinMaxDec created above is thrown away when the code is missing.
            if (dbl == null || !dbl.HasValue) return null;

            // Codes below 10 get a writable 0..1 row with scale 1. No switch case is below 10, so
            // these settings stay as they are.
            if(dbl.Value<10)
            {
                mm.Min = 0; mm.Max = 1; mm.DecimalPlaces = 0; mm.Divisor = 1; mm.Signed = false; mm.Readable = true; mm.Writeable = true;
            }

            // The cast drops any fractional part before matching. Each case sets all seven fields,
            // so the result does not depend on the defaults above.
            switch ((int)dbl.Value)
            {
                case 32: mm.Min = 0; mm.Max = 10; mm.DecimalPlaces = 2; mm.Divisor = 1000; mm.Signed = false;  mm.Readable = true; mm.Writeable = true; break;//0-10V
                case 112: mm.Min = 0; mm.Max = 10; mm.DecimalPlaces = 2; mm.Divisor = 1000; mm.Signed = false; mm.Readable = true; mm.Writeable = false; break; //0-10V

                case 145: mm.Min = 0; mm.Max = 100; mm.DecimalPlaces = 0; mm.Divisor = 1; mm.Signed = false; mm.Readable = true; mm.Writeable = true; break;//0-100 %
                case 144: mm.Min = 0; mm.Max = 100; mm.DecimalPlaces = 0; mm.Divisor = 1; mm.Signed = false; mm.Readable = true; mm.Writeable = false; break;// 0-100 %

                case 36: mm.Min = 0; mm.Max = 1; mm.DecimalPlaces = 0; mm.Divisor = 1; mm.Signed = false; mm.Readable = true; mm.Writeable = false; break;//Dual D
                case 128: mm.Min = 4; mm.Max = 20; mm.DecimalPlaces = 2; mm.Divisor = 100; mm.Signed = false; mm.Readable = true; mm.Writeable = false; break;// 4 - 20mA

                // Codes 37 and 40 share one setup: a read-only whole number with no upper limit
                // below int.MaxValue.
                case 37:
                case 40: mm.Min = 0; mm.Max = int.MaxValue; mm.DecimalPlaces = 0; mm.Divisor = 1; mm.Signed = false; mm.Readable = true; mm.Writeable = false; break;//F_Contact

                // Codes 33 and 34 give a signed value with scale 10 and one decimal place. For
                // example, raw 215 maps to 21.5 within the -50 to 200 range.
                case 33:
                case 34: mm.Min = -50; mm.Max = 200; mm.DecimalPlaces = 1; mm.Divisor = 10; mm.Signed = true; mm.Readable = true; mm.Writeable = false; break;//TP-100

                case 39: mm.Min = 0; mm.Max = 10000; mm.DecimalPlaces = 0; mm.Divisor = 1; mm.Signed = false; mm.Readable = true; mm.Writeable = false; break;// RPM Tacho
            }

            return mm;
        }
    }
}
