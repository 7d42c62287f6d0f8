/*
 * Builds a WPF settings panel for one analog Modbus module. The constructor stores the port and
 * the module, makes the control its own DataContext and calls FillWithControls, which empties six
 * layout panels and refills them with setting controls whose starting values come from register
 * reads over the shared FutusModbusComPort. The twelve configuration registers 2101–2112 drive
 * most of the rest: Cast24To32 turns codes 36 and 37 into per-entry flags and extra reads, and
 * getMinMax turns each code into limits for the values at registers 101–112. Controls call back
 * into the panel after a change: the address control goes through CheckStaticAddresse and
 * UpdateAnalogModul, status controls reset each other through clearRemarks, and two triggers
 * rebuild everything through ReadValueFromDevice. UpdateRemarks repeats the same reads and updates
 * the existing controls in place instead of rebuilding them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.View.Common.ModbusSettingsTemplates;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Common.Converter;
using Lorralor.Core.Logging;
namespace Lorralor.Assemble.ViewModel.Modules.FutusSerie.ModbusControls
{
	public partial class AnalogModulSettings : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Signature for an address check supplied from outside: it receives the module's current
		/// address and the proposed one and returns true to accept the change.
		/// </summary>
		public delegate bool CheckAddresseDelegate(ushort oldAddress, ushort newAddress);
		/// <summary>
		/// Public field, so the owner assigns it after construction; while it stays null,
		/// CheckStaticAddresse accepts every address the numeric control allows.
		/// </summary>
		public AnalogModulSettings.CheckAddresseDelegate CheckAddresseFunction;
		/// <summary>
		/// The single channel for every register read in this class; the same instance is also
		/// handed to each setting control it creates, so all of them talk to the device through it.
		/// </summary>
		private FutusModbusComPort comPort;
		/// <summary>
		/// Backing field for Test, which the constructor fills with a fixed string; since the
		/// control is its own DataContext, the XAML can bind to it.
		/// </summary>
		private string _Test;
		private AnalogModul _Modul;
		public string Test
		{
			get
			{
				return this._Test;
			}
			set
			{
				this._Test = value;
			}
		}
		/// <summary>
		/// Only the constructor assigns the module itself, but its Address is changed later by
		/// UpdateAnalogModul, and every register read uses that current address.
		/// </summary>
		public AnalogModul Modul
		{
			get
			{
				return this._Modul;
			}
			private set
			{
				this._Modul = value;
			}
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The cast to AnalogModul throws InvalidCastException for any other ModulBase subtype, and
		/// that exception is not caught here. InitializeComponent must run first so the layout
		/// panels exist, and comPort and Modul must be set before FillWithControls, because it
		/// reads both straight away.
		/// </summary>
		public AnalogModulSettings(ModulBase modul, FutusModbusComPort comPort)
		{
			this.InitializeComponent();
			this.comPort = comPort;
			this.Modul = (AnalogModul)modul;
			this.Test = "TestSetting";
			// Pointing DataContext at the control lets the XAML bind to Test and Modul without a
			// separate view model.
			this.DataContext = this;
			this.FillWithControls();
		}
		/// <summary>
		/// Raises PropertyChanged with the given name when at least one handler is attached; with
		/// no subscribers it does nothing.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// Rebuilds all six panels from scratch and reads the device while doing so: registers 7–8,
		/// 2101–2112, 101–112 and, based on the configuration codes, single registers from
		/// 3101–3112 and integer pairs from 1101 onward. Because the panels are cleared first and
		/// then filled one control at a time, an exception partway through leaves only the controls
		/// added before the failure.
		/// </summary>
		private void FillWithControls()
		{
			try
			{
				// Clearing first keeps repeated calls (from ReadValueFromDevice) from stacking
				// duplicate controls; each panel then gets a PinSettingControl as its first child
				// before its setting controls.
				this.LayoutBase.Children.Clear();
				this.LayoutVoltageSetup.Children.Clear();
				this.LayoutCurrentSetup.Children.Clear();
				this.LayoutStatus.Children.Clear();
				this.LayoutRemarks.Children.Clear();
				this.LayoutSpecial.Children.Clear();
				this.LayoutBase.Children.Add(new PinSettingControl());
				this.LayoutVoltageSetup.Children.Add(new PinSettingControl());
				this.LayoutCurrentSetup.Children.Add(new PinSettingControl());
				this.LayoutStatus.Children.Add(new PinSettingControl());
				this.LayoutRemarks.Children.Add(new PinSettingControl());
				this.LayoutSpecial.Children.Add(new PinSettingControl());
				// Modbus slave addresses are passed as a byte, so an address above 255 would wrap,
				// e.g. 300 becomes 44; every control in this build shares this one value.
				byte address = (byte)this.Modul.Address;
				// The stored baud rate is divided by 100 before parsing, e.g. 9600 becomes the
				// string "96", which Enum.Parse matches against the enum's names or, since it is
				// numeric, converts to the value 96. When the setting is missing, the int.MinValue
				// default passes through the same division and parse.
				FutusModbusComPort.SupportedBaudrates supportedBaudrates = (FutusModbusComPort.SupportedBaudrates)System.Enum.Parse(typeof(FutusModbusComPort.SupportedBaudrates), (this.comPort.ConnectInfo.GetIntSetting(Model.Communication.Interfaces.InterfaceSettingIndex.InterfaceBaudRate, int.MinValue) / 100).ToString(), true);
				// The parity setting is a text name parsed case-insensitively into
				// System.IO.Ports.Parity; a name the enum doesn't know throws ArgumentException
				// and ends the build in the catch below.
				Parity parity = (Parity)System.Enum.Parse(typeof(Parity), this.comPort.ConnectInfo.GetStringSetting(Model.Communication.Interfaces.InterfaceSettingIndex.InterfaceParity), true);
				// Register 1 shows the module type; the raw value is the module's own type enum
				// cast to ushort rather than a device read.
				this.LayoutBase.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 1,
					SelectedValue = this.Modul.DisplayName,
					RawValue = (ushort)this.Modul.FutusModulType,
					DisplayName = Globals.GetResourceValue("futusModulType"),
				});
				// The firmware text loses every "V" and must then be a plain unsigned number, e.g.
				// "V12" gives 12; text with a dot or other characters makes Convert.ToUInt16 throw
				// FormatException, which ends the build.
				this.LayoutBase.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2,
					SelectedValue = this.Modul.Firmware,
					RawValue = System.Convert.ToUInt16(this.Modul.Firmware.Replace("V", string.Empty)),
					DisplayName = Globals.GetResourceValue("futusFirmwareVersion"),
				});
				// Register 3 is displayed with a fixed text and raw value 1; nothing is read from
				// the device for it.
				this.LayoutBase.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 3,
					SelectedValue = "2.5kV",
					RawValue = 1,
					DisplayName = Globals.GetResourceValue("dataIsolationVoltage"),
				});
				// The only editable base setting without a device read: BeforeChangeFunction lets
				// CheckStaticAddresse veto a new address, AfterChangeFunction passes the accepted
				// value to UpdateAnalogModul, and the allowed range comes from the module's
				// MinAddress and MaxAddress.
				this.LayoutBase.Children.Add(new NumericSettingControl(this.comPort, address)
				{
					RegisterId = 4,
					SelectedValue = (double)this.Modul.Address,
					RawValue = (ushort)this.Modul.Address,
					BeforeChangeFunction = new NumericSettingControl.BeforeChangeDelegate(this.CheckStaticAddresse),
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
					Min = (double)this.Modul.MinAddress,
					Max = (double)this.Modul.MaxAddress,
					DecimalPlaces = 0,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("futusAddress"),
				});
				// Baud rate and parity come from the local connection settings, not from a
				// register read, and get no RawValue.
				this.LayoutBase.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 5,
					SelectedValue = supportedBaudrates,
					EnumType = PossibleEnumTypes.BaudRate,
					DisplayName = Globals.GetResourceValue("futusBaudrate"),
				});
				this.LayoutBase.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 6,
					SelectedValue = parity,
					EnumType = PossibleEnumTypes.Parity,
					DisplayName = Globals.GetResourceValue("futusParitycheck"),
				});
				// One read of two registers serves both following controls: array[0] is register 7
				// and array[1] is register 8. The fourth constructor argument has the same role as
				// the Divisor that UpdateRemarks sets on other controls.
				DoubleN[] array = this.comPort.ReadRegister((byte)this.Modul.Address, 7, 2);
				// Editable in steps of 100 between 400 and 2000, with no decimals.
				this.LayoutBase.Children.Add(new NumericSettingControl(this.comPort, address, array[0].Value, 0.01)
				{
					RegisterId = 7,
					IncrementStep = 100,
					Min = 400.0,
					Max = 2000.0,
					DecimalPlaces = 0,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("modulDataCycleTime"),
				});
				this.LayoutBase.Children.Add(new NumericSettingControl(this.comPort, address, array[1].Value, 10.0)
				{
					RegisterId = 8,
					Min = 0.1,
					Max = 6000.0,
					DecimalPlaces = 1,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleReadCycle"),
				});
				array = this.comPort.ReadRegister((byte)this.Modul.Address, 2101, 12);
				// Each code is turned into text and parsed into the enum, so a code with no named
				// member still parses to its numeric value, while a fractional reading such as
				// 36.5 would fail to parse and end the build. After a change the control calls
				// UpdateAnalogModul.
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2101,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_0",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[0].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2102,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_1",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[1].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2103,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_2",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[2].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2104,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_3",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[3].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2105,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_4",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[4].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2106,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_5",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[5].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2107,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_6",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[6].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2108,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_7",
					SelectedValue = (AXConfigTypes)System.Enum.Parse(typeof(AXConfigTypes), array[7].Value.ToString()),
					EnumType = PossibleEnumTypes.AXConfig,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				// From the ninth entry (register 2109) on, the codes are parsed as TXConfigTypes
				// and offered with the TXConfig1 choice list instead of AXConfig.
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2109,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_8",
					SelectedValue = (TXConfigTypes)System.Enum.Parse(typeof(TXConfigTypes), array[8].Value.ToString()),
					EnumType = PossibleEnumTypes.TXConfig1,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2110,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_9",
					SelectedValue = (TXConfigTypes)System.Enum.Parse(typeof(TXConfigTypes), array[9].Value.ToString()),
					EnumType = PossibleEnumTypes.TXConfig1,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2111,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_10",
					SelectedValue = (TXConfigTypes)System.Enum.Parse(typeof(TXConfigTypes), array[10].Value.ToString()),
					EnumType = PossibleEnumTypes.TXConfig1,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				this.LayoutVoltageSetup.Children.Add(new EnumSettingControl(this.comPort, address)
				{
					RegisterId = 2112,
					Readable = true,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_11",
					SelectedValue = (TXConfigTypes)System.Enum.Parse(typeof(TXConfigTypes), array[11].Value.ToString()),
					EnumType = PossibleEnumTypes.TXConfig1,
					AfterChangeFunction = new EnumSettingControl.AfterChangeDelegate(this.UpdateAnalogModul),
				});
				// Result buffers for Cast24To32, twelve entries each, one per configuration code.
				// By parameter position, array2 receives the single-register reads from 3101+i and
				// array4 the "code is 36" flags; writeRegister receives the "code is 37" flags and
				// array3 the integer reads from 1101+2i.
				DoubleN[] array2 = new DoubleN[12];
				DoubleN[] array3 = new DoubleN[12];
				bool[] array4 = new bool[12];
				bool[] writeRegister = new bool[12];
				// Requires array to still hold the twelve codes from 2101–2112; fewer than twelve
				// entries would throw IndexOutOfRangeException inside the loop.
				this.Cast24To32(ref array, ref array2, ref array4, ref writeRegister, ref array3);
				// Registers 3101–3112: each control is readable and writeable only where its
				// configuration code is 36, and it starts from the value Cast24To32 read for it or
				// 0.0 otherwise. Example: code 36 at index 5 enables register 3106 with the value
				// read from 3106.
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[0].Value, 1.0)
				{
					RegisterId = 3101,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[0],
					Writeable = array4[0],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_0",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[1].Value, 1.0)
				{
					RegisterId = 3102,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[1],
					Writeable = array4[1],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_1",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[2].Value, 1.0)
				{
					RegisterId = 3103,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[2],
					Writeable = array4[2],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_2",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[3].Value, 1.0)
				{
					RegisterId = 3104,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[3],
					Writeable = array4[3],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_3",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[4].Value, 1.0)
				{
					RegisterId = 3105,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[4],
					Writeable = array4[4],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_4",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[5].Value, 1.0)
				{
					RegisterId = 3106,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[5],
					Writeable = array4[5],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_5",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[6].Value, 1.0)
				{
					RegisterId = 3107,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[6],
					Writeable = array4[6],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_6",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[7].Value, 1.0)
				{
					RegisterId = 3108,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[7],
					Writeable = array4[7],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_7",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[8].Value, 1.0)
				{
					RegisterId = 3109,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[8],
					Writeable = array4[8],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_8",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[9].Value, 1.0)
				{
					RegisterId = 3110,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[9],
					Writeable = array4[9],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_9",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[10].Value, 1.0)
				{
					RegisterId = 3111,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[10],
					Writeable = array4[10],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_10",
				});
				this.LayoutCurrentSetup.Children.Add(new NumericSettingControl(this.comPort, address, array2[11].Value, 1.0)
				{
					RegisterId = 3112,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = array4[11],
					Writeable = array4[11],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_11",
				});
				// Status registers 9101–9112 are write-only 0/1 switches that start at 0. Each is
				// writeable only where its configuration code is 37, and after a write
				// clearRemarks sets every status control back to 0.
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9101,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[0],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_0",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9102,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[1],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_1",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9103,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[2],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_2",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9104,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[3],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_3",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9105,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[4],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_4",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9106,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[5],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_5",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9107,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[6],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_6",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9108,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[7],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_7",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9109,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[8],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_8",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9110,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[9],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_9",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9111,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[10],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_10",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9112,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = writeRegister[11],
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_11",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				// Register 9100 is always writeable, whatever the configuration codes, and also
				// resets the status controls after a write.
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9100,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("status") + ": all",
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.clearRemarks),
				});
				// After a write to 9300, ReadValueFromDevice waits and then rebuilds every panel,
				// so all displayed values are read from the device again.
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9300,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = true,
					DisplayName = Globals.GetResourceValue("remarks"),
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.ReadValueFromDevice),
				});
				// Register 9999 acts like 9300, triggering a full re-read after a write; only its
				// extra top margin sets it apart visually in the list.
				this.LayoutStatus.Children.Add(new NumericSettingControl(this.comPort, address, 0.0, 1.0)
				{
					RegisterId = 9999,
					Min = 0.0,
					Max = 1.0,
					DecimalPlaces = 0,
					Readable = false,
					Writeable = true,
					DisplayName = Globals.GetResourceValue(string.Empty),
					LineMargin = new System.Windows.Thickness(10.0, 15.0, 0.0, 2.5),
					AfterChangeFunction = new NumericSettingControl.AfterChangeDelegate(this.ReadValueFromDevice),
				});
				// getMinMax has to run before array is replaced on the next line, because it
				// converts the configuration codes, not the values. An entry with a missing code
				// yields null here, and reading that entry's Divisor below throws
				// NullReferenceException, which stops the build in the catch.
				MinMaxDec[] minMax = this.getMinMax(array);
				array = this.comPort.ReadRegister((byte)this.Modul.Address, 101, 12);
				// Registers 101–112 use the limits derived from the matching configuration code:
				// code 33 at index 0, for example, gives register 101 a signed range of -50 to 200
				// with one decimal and divisor 10, and makes it read-only.
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[0].Value, (double)minMax[0].Divisor, minMax[0].Signed)
				{
					RegisterId = 101,
					Signed = minMax[0].Signed,
					Min = minMax[0].Min,
					Max = minMax[0].Max,
					DecimalPlaces = minMax[0].DecimalPlaces,
					Readable = minMax[0].Readable,
					Writeable = minMax[0].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_0",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[1].Value, (double)minMax[1].Divisor, minMax[1].Signed)
				{
					RegisterId = 102,
					Signed = minMax[1].Signed,
					Min = minMax[1].Min,
					Max = minMax[1].Max,
					DecimalPlaces = minMax[1].DecimalPlaces,
					Readable = minMax[1].Readable,
					Writeable = minMax[1].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_1",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[2].Value, (double)minMax[2].Divisor, minMax[2].Signed)
				{
					RegisterId = 103,
					Signed = minMax[2].Signed,
					Min = minMax[2].Min,
					Max = minMax[2].Max,
					DecimalPlaces = minMax[2].DecimalPlaces,
					Readable = minMax[2].Readable,
					Writeable = minMax[2].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_2",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[3].Value, (double)minMax[3].Divisor, minMax[3].Signed)
				{
					RegisterId = 104,
					Signed = minMax[3].Signed,
					Min = minMax[3].Min,
					Max = minMax[3].Max,
					DecimalPlaces = minMax[3].DecimalPlaces,
					Readable = minMax[3].Readable,
					Writeable = minMax[3].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_3",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[4].Value, (double)minMax[4].Divisor, minMax[4].Signed)
				{
					RegisterId = 105,
					Signed = minMax[4].Signed,
					Min = minMax[4].Min,
					Max = minMax[4].Max,
					DecimalPlaces = minMax[4].DecimalPlaces,
					Readable = minMax[4].Readable,
					Writeable = minMax[4].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_4",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[5].Value, (double)minMax[5].Divisor, minMax[5].Signed)
				{
					RegisterId = 106,
					Signed = minMax[5].Signed,
					Min = minMax[5].Min,
					Max = minMax[5].Max,
					DecimalPlaces = minMax[5].DecimalPlaces,
					Readable = minMax[5].Readable,
					Writeable = minMax[5].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_5",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[6].Value, (double)minMax[6].Divisor, minMax[6].Signed)
				{
					RegisterId = 107,
					Signed = minMax[6].Signed,
					Min = minMax[6].Min,
					Max = minMax[6].Max,
					DecimalPlaces = minMax[6].DecimalPlaces,
					Readable = minMax[6].Readable,
					Writeable = minMax[6].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_6",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[7].Value, (double)minMax[7].Divisor, minMax[7].Signed)
				{
					RegisterId = 108,
					Signed = minMax[7].Signed,
					Min = minMax[7].Min,
					Max = minMax[7].Max,
					DecimalPlaces = minMax[7].DecimalPlaces,
					Readable = minMax[7].Readable,
					Writeable = minMax[7].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_7",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[8].Value, (double)minMax[8].Divisor, minMax[8].Signed)
				{
					RegisterId = 109,
					Signed = minMax[8].Signed,
					Min = minMax[8].Min,
					Max = minMax[8].Max,
					DecimalPlaces = minMax[8].DecimalPlaces,
					Readable = minMax[8].Readable,
					Writeable = minMax[8].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_8",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[9].Value, (double)minMax[9].Divisor, minMax[9].Signed)
				{
					RegisterId = 110,
					Signed = minMax[9].Signed,
					Min = minMax[9].Min,
					Max = minMax[9].Max,
					DecimalPlaces = minMax[9].DecimalPlaces,
					Readable = minMax[9].Readable,
					Writeable = minMax[9].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_9",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[10].Value, (double)minMax[10].Divisor, minMax[10].Signed)
				{
					RegisterId = 111,
					Signed = minMax[10].Signed,
					Min = minMax[10].Min,
					Max = minMax[10].Max,
					DecimalPlaces = minMax[10].DecimalPlaces,
					Readable = minMax[10].Readable,
					Writeable = minMax[10].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_10",
				});
				this.LayoutRemarks.Children.Add(new NumericSettingControl(this.comPort, address, array[11].Value, (double)minMax[11].Divisor, minMax[11].Signed)
				{
					RegisterId = 112,
					Signed = minMax[11].Signed,
					Min = minMax[11].Min,
					Max = minMax[11].Max,
					DecimalPlaces = minMax[11].DecimalPlaces,
					Readable = minMax[11].Readable,
					Writeable = minMax[11].Writeable,
					DisplayName = Globals.GetResourceValue("moduleInput") + "U_11",
				});
				// Integer registers occupy two addresses each, so the ids step by two, 1101, 1103
				// … 1123, matching the 1101+2i address that Cast24To32 reads. They are never
				// writeable and are readable only where the configuration code is 37; elsewhere
				// they show 0.
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[0].Value, 1.0, false)
				{
					RegisterId = 1101,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[0],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_0",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[1].Value, 1.0, false)
				{
					RegisterId = 1103,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[1],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_1",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[2].Value, 1.0, false)
				{
					RegisterId = 1105,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[2],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_2",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[3].Value, 1.0, false)
				{
					RegisterId = 1107,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[3],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_3",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[4].Value, 1.0, false)
				{
					RegisterId = 1109,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[4],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_4",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[5].Value, 1.0, false)
				{
					RegisterId = 1111,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[5],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_5",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[6].Value, 1.0, false)
				{
					RegisterId = 1113,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[6],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_6",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[7].Value, 1.0, false)
				{
					RegisterId = 1115,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[7],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_7",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[8].Value, 1.0, false)
				{
					RegisterId = 1117,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[8],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_8",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[9].Value, 1.0, false)
				{
					RegisterId = 1119,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[9],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_9",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[10].Value, 1.0, false)
				{
					RegisterId = 1121,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[10],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_10",
				});
				this.LayoutSpecial.Children.Add(new NumericSettingControl(this.comPort, address, array3[11].Value, 1.0, false)
				{
					RegisterId = 1123,
					Min = 0.0,
					Max = 2147483647.0,
					IsInteger = true,
					DecimalPlaces = 0,
					Readable = writeRegister[11],
					Writeable = false,
					DisplayName = Globals.GetResourceValue("moduleInput") + "I_11",
				});
			}
			catch (System.Exception exception)
			{
				// Any failure during the build, whether a register read, a parse or a null limit,
				// is logged and swallowed, so the caller gets no exception and sees whatever
				// controls were added before the failure.
				Log.Error("Error", exception);
			}
		}
		/// <summary>
		/// Walks exactly twelve configuration codes and, for each index i, fills four results: the
		/// Scaleable flag (code 36), the Integerable flag (code 37), the single register 3101+i
		/// when the code is 36, and the integer read at 1101+2i when the code is 37. Entries with
		/// other codes get 0.0 in both value arrays. Example: code 37 at i = 3 reads the integer at
		/// 1107, the register of the I_3 control. Each matching code costs one extra device round
		/// trip.
		/// </summary>
		private void Cast24To32(ref DoubleN[] input24, ref DoubleN[] output32input, ref bool[] Scaleable, ref bool[] Integerable, ref DoubleN[] output32)
		{
			for (int i = 0; i < 12; i++)
			{
				// The codes are compared as exact doubles; since one code can't equal both 36 and
				// 37, at most one of the two extra reads happens per entry.
				bool flag = input24[i].Value == 36.0;
				bool flag2 = input24[i].Value == 37.0;
				Scaleable[i] = flag;
				Integerable[i] = flag2;
				if (flag)
				{
					// Reads one register and keeps its first result; the address comes from Modul
					// at call time, so a changed module address is honoured.
					output32input[i] = this.comPort.ReadRegister((byte)this.Modul.Address, (ushort)(3101 + i), 1)[0];
				}
				else
				{
					output32input[i] = 0.0;
				}
				if (flag2)
				{
					// Register addresses advance by two per entry because each integer spans two
					// consecutive registers.
					output32[i] = this.comPort.ReadInteger((byte)this.Modul.Address, (ushort)(1101 + i * 2));
				}
				else
				{
					output32[i] = 0.0;
				}
			}
		}
		/// <summary>
		/// Handler for registers 9300 and 9999: it runs the address update through
		/// UpdateAnalogModul, pauses 500 ms, then rebuilds all panels with FillWithControls. The
		/// pause blocks the thread that raised the change for that half second.
		/// </summary>
		private void ReadValueFromDevice(ushort RegisterId)
		{
			this.UpdateAnalogModul(1);
			System.Threading.Thread.Sleep(500);
			this.FillWithControls();
		}
		/// <summary>
		/// Stores the given value as the module's address and copies it, cut to a byte, into every
		/// control of the base, voltage, current, status and remarks panels, so their later reads
		/// and writes go to that address. Each foreach casts every child to SettingsControlBase, so
		/// every child of those panels, the PinSettingControl added first included, must derive
		/// from it.
		/// </summary>
		private void UpdateAnalogModul(ushort RegisterId)
		{
			this.Modul.Address = RegisterId;
			foreach (SettingsControlBase settingsControlBase in this.LayoutBase.Children)
			{
				settingsControlBase.ModulAddress = (byte)this.Modul.Address;
			}
			foreach (SettingsControlBase settingsControlBase2 in this.LayoutVoltageSetup.Children)
			{
				settingsControlBase2.ModulAddress = (byte)this.Modul.Address;
			}
			foreach (SettingsControlBase settingsControlBase3 in this.LayoutCurrentSetup.Children)
			{
				settingsControlBase3.ModulAddress = (byte)this.Modul.Address;
			}
			foreach (SettingsControlBase settingsControlBase4 in this.LayoutStatus.Children)
			{
				settingsControlBase4.ModulAddress = (byte)this.Modul.Address;
			}
			foreach (SettingsControlBase settingsControlBase5 in this.LayoutRemarks.Children)
			{
				settingsControlBase5.ModulAddress = (byte)this.Modul.Address;
			}
		}
		/// <summary>
		/// Accepts the new address when no external check is set; otherwise asks
		/// CheckAddresseFunction with the current and proposed address, e.g. a module at 5 changed
		/// to 7 calls it with (5, 7), and its answer decides.
		/// </summary>
		private bool CheckStaticAddresse(ushort NewAddresse)
		{
			return this.CheckAddresseFunction == null || this.CheckAddresseFunction((ushort)this.Modul.Address, NewAddresse);
		}
		/// <summary>
		/// Parameterless form that forwards to the register-id overload with 0; that overload does
		/// not use its argument.
		/// </summary>
		private void UpdateRemarks()
		{
			this.UpdateRemarks(0);
		}
		/// <summary>
		/// Refreshes the existing controls in place instead of rebuilding them: it reads the
		/// configuration codes 2101–2112 and the values 101–112 once, derives limits and flags the
		/// same way FillWithControls does, then updates each panel by index. It makes the same
		/// extra per-entry reads through Cast24To32.
		/// </summary>
		private void UpdateRemarks(ushort RegisterID)
		{
			DoubleN[] array = this.comPort.ReadRegister((byte)this.Modul.Address, 2101, 12);
			DoubleN[] array2 = this.comPort.ReadRegister((byte)this.Modul.Address, 101, 12);
			MinMaxDec[] array3 = this.getMinMax(array);
			DoubleN[] array4 = new DoubleN[12];
			DoubleN[] array5 = new DoubleN[12];
			bool[] array6 = new bool[12];
			bool[] scaleable = new bool[12];
			// By parameter position, array6 receives the code-36 flags and the variable named
			// scaleable receives the code-37 flags; the loops below rely on that order.
			this.Cast24To32(ref array, ref array4, ref array6, ref scaleable, ref array5);
			foreach (NumericSettingControl numericSettingControl in System.Linq.Enumerable.OfType<NumericSettingControl>(this.LayoutRemarks.Children))
			{
				// Maps a register id back to an array index: 101 gives 0 and 112 gives 11. Entries
				// whose value is missing or whose code produced no limits keep their previous
				// settings.
				int num = numericSettingControl.RegisterId - 100 - 1;
				if (num < System.Linq.Enumerable.Count<DoubleN>(array2) && array2[num].HasValue && array3[num] != null)
				{
					numericSettingControl.Min = array3[num].Min;
					numericSettingControl.Max = array3[num].Max;
					numericSettingControl.DecimalPlaces = array3[num].DecimalPlaces;
					numericSettingControl.Divisor = (double)array3[num].Divisor;
					numericSettingControl.Writeable = array3[num].Writeable;
					numericSettingControl.Readable = array3[num].Readable;
					numericSettingControl.SetValue(array2[num]);
				}
			}
			int num2 = 0;
			// The special controls are matched by position with a running counter instead of by
			// id, because their ids step by two from 1101. The counter advances even for skipped
			// entries, so positions stay aligned. Readability here follows the code-37 flags.
			foreach (NumericSettingControl numericSettingControl2 in System.Linq.Enumerable.OfType<NumericSettingControl>(this.LayoutSpecial.Children))
			{
				if (num2 < System.Linq.Enumerable.Count<DoubleN>(array5) && array5[num2].HasValue)
				{
					numericSettingControl2.Readable = scaleable[num2];
					numericSettingControl2.SetValue(array5[num2]);
				}
				num2++;
			}
			foreach (EnumSettingControl enumSettingControl in System.Linq.Enumerable.OfType<EnumSettingControl>(this.LayoutVoltageSetup.Children))
			{
				// Register 2101 gives index 0; each configuration control receives its freshly
				// read code unchanged.
				int num4 = enumSettingControl.RegisterId - 2100 - 1;
				if (num4 < System.Linq.Enumerable.Count<DoubleN>(array) && array[num4].HasValue)
				{
					enumSettingControl.SetValue(array[num4]);
				}
			}
			foreach (NumericSettingControl numericSettingControl3 in System.Linq.Enumerable.OfType<NumericSettingControl>(this.LayoutCurrentSetup.Children))
			{
				// Register 3101 gives index 0; readability and writeability both follow the
				// code-36 flags, as in FillWithControls.
				int num5 = numericSettingControl3.RegisterId - 3100 - 1;
				if (num5 < System.Linq.Enumerable.Count<DoubleN>(array4) && array4[num5].HasValue && num5 < System.Linq.Enumerable.Count<bool>(array6))
				{
					numericSettingControl3.Writeable = array6[num5];
					numericSettingControl3.Readable = array6[num5];
					numericSettingControl3.SetValue(array4[num5]);
				}
			}
			foreach (NumericSettingControl numericSettingControl4 in System.Linq.Enumerable.OfType<NumericSettingControl>(this.LayoutStatus.Children))
			{
				// Register 9101 gives index 0. The ids 9100 (index -1), 9300 and 9999 fall outside
				// 0–11 and go to the else branch, so only 9101–9112 get their writeability from
				// the code-37 flags; every status control is set back to 0 either way.
				int num6 = numericSettingControl4.RegisterId - 9100 - 1;
				if (num6 >= 0 && num6 < System.Linq.Enumerable.Count<bool>(scaleable))
				{
					numericSettingControl4.Writeable = scaleable[num6];
					numericSettingControl4.SetValue(0.0);
				}
				else
				{
					numericSettingControl4.SetValue(0.0);
				}
			}
		}
		/// <summary>
		/// Sets the displayed value of every status control, the trigger rows 9300 and 9999
		/// included, back to 0 after any one of them is written; the register id argument is not
		/// used.
		/// </summary>
		private void clearRemarks(ushort RegisterId)
		{
			foreach (NumericSettingControl numericSettingControl in System.Linq.Enumerable.OfType<NumericSettingControl>(this.LayoutStatus.Children))
			{
				numericSettingControl.SetValue(0.0);
			}
		}
		/// <summary>
		/// Converts each configuration code into its limits; the result has the same length as the
		/// input, with null wherever a code is missing.
		/// </summary>
		private MinMaxDec[] getMinMax(DoubleN[] doubleN)
		{
			MinMaxDec[] array = new MinMaxDec[doubleN.Length];
			for (int i = 0; i < doubleN.Length; i++)
			{
				array[i] = this.getMinMax(doubleN[i]);
			}
			return array;
		}
		/// <summary>
		/// Translates one configuration code into range, decimal places, divisor, sign and access
		/// flags. A null or empty input returns null. A code not listed in the switch returns the
		/// freshly created MinMaxDec unchanged, with whatever defaults that class gives its
		/// members.
		/// </summary>
		private MinMaxDec getMinMax(DoubleN doubleN)
		{
			MinMaxDec minMaxDec = new MinMaxDec();
			if (doubleN == null || !doubleN.HasValue)
			{
				return null;
			}
			// The code is truncated to int before matching, so 32.7 would match case 32.
			switch ((int)doubleN.Value)
			{
				// Codes 32 and 112 share the range 0–10 with two decimals and divisor 1000; only
				// 32 is writeable.
				case 32:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 10.0;
					minMaxDec.DecimalPlaces = 2;
					minMaxDec.Divisor = 1000;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = true;
					break;
				case 112:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 10.0;
					minMaxDec.DecimalPlaces = 2;
					minMaxDec.Divisor = 1000;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
				// Codes 145 and 144 share the range 0–100 in whole numbers; only 145 is writeable.
				case 145:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 100.0;
					minMaxDec.DecimalPlaces = 0;
					minMaxDec.Divisor = 1;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = true;
					break;
				case 144:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 100.0;
					minMaxDec.DecimalPlaces = 0;
					minMaxDec.Divisor = 1;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
				// Code 36 is a read-only 0/1 value; the same code also enables the extra reads
				// from 3101+i in Cast24To32.
				case 36:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 1.0;
					minMaxDec.DecimalPlaces = 0;
					minMaxDec.Divisor = 1;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
				// Code 128 is the only range that doesn't start at 0: 4 to 20 with two decimals
				// and divisor 100, read-only.
				case 128:
					minMaxDec.Min = 4.0;
					minMaxDec.Max = 20.0;
					minMaxDec.DecimalPlaces = 2;
					minMaxDec.Divisor = 100;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
				// Codes 37 and 40 share an unsigned integer range up to int.MaxValue; code 37
				// additionally turns on the integer reads at 1101+2i in Cast24To32.
				case 37:
				case 40:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 2147483647.0;
					minMaxDec.DecimalPlaces = 0;
					minMaxDec.Divisor = 1;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
				// Codes 33 and 34 are the only signed case: -50 to 200 with one decimal and
				// divisor 10, read-only.
				case 33:
				case 34:
					minMaxDec.Min = -50.0;
					minMaxDec.Max = 200.0;
					minMaxDec.DecimalPlaces = 1;
					minMaxDec.Divisor = 10;
					minMaxDec.Signed = true;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
				// Code 39 allows whole numbers from 0 to 10000 and is read-only.
				case 39:
					minMaxDec.Min = 0.0;
					minMaxDec.Max = 10000.0;
					minMaxDec.DecimalPlaces = 0;
					minMaxDec.Divisor = 1;
					minMaxDec.Signed = false;
					minMaxDec.Readable = true;
					minMaxDec.Writeable = false;
					break;
			}
			return minMaxDec;
		}
	}
}
