using System;
using Lorralor.Assemble.Model.Communication.Interfaces;

namespace Lorralor.Assemble.Model.Communication.Interfaces;

/// <summary>
/// Each type is a single bit. FutusModbus uses the top bit, 0x8000000000000000, and bits 0x10,
/// 0x200 and 0x20000000 are unused.
/// </summary>
[Flags]
public enum CommunicationInterfaceTypeFlags : ulong
{
	None = 0uL,
	NotDefined = None,
	Futus = 1uL,
	FutusModbus = 0x8000000000000000uL,
	Beckhoff = 2uL,
	MBus = 4uL,
	KNXIP = 8uL,
	KNXTinySerial = 0x20uL,
	ModbusRTU = 0x40uL,
	ModbusIP = 0x80uL,
	EnoceanESP3 = 0x100uL,
	BacnetIP = 0x400uL,
	DundH = 0x800uL,
	Raspberry = 0x1000uL,
	CustomBusSerial = 0x2000uL,
	WagoModbus = 0x4000uL,
	Codesys = 0x8000uL,
	OpcXml = 0x10000uL,
	OpcDa = 0x20000uL,
	OpcUa = 0x40000uL,
	Wago = 0x80000uL,
	DaliIP = 0x100000uL,
	DaliRS232 = 0x200000uL,
	Snmp = 0x400000uL,
	EnoceanEVC = 0x800000uL,
	CustomBusEthernet = 0x1000000uL,
	WagoSRC = 0x2000000uL,
	WagoSRCExtension = 0x4000000uL,
	WagoSRCDali = 0x8000000uL,
	SmiRS485 = 0x10000000uL,
	PhoenixModbus = 0x40000000uL,
	PhoenixAxl = 0x80000000uL,
	VelvenexModbus = 0x100000000uL,
	VelvenexModbusTcp = 0x200000000uL,
	NayaxRS232 = 0x400000000uL,
	OCPP = 0x800000000uL,
	MQTT = 0x1000000000uL,
	MecMeter = 0x2000000000uL,
	Renvatro = 0x4000000000uL
}
/// <summary>
/// Enumerates the resultierende Types of CommunicationInterfaces.
/// </summary>
public enum CommunicationInterfaceTypes : byte
{
	Futus = 0,
	FutusModbus = 100,
	Beckhoff = 1,
	MBus = 2,
	KNXIP = 3,
	KNXTinySerial = 5,
	ModbusRTU = 6,
	ModbusIP = 7,
	EnoceanESP3 = 8,
	BacnetIP = 10,
	DundH = 11,
	Raspberry = 12,
	CustomBusSerial = 13,
	WagoModbus = 14,
	Codesys = 15,
	OpcXml = 16,
	OpcDa = 17,
	OpcUa = 18,
	Wago = 19,
	DaliIP = 20,
	DaliRS232 = 21,
	Snmp = 22,
	EnoceanEVC = 23,
	CustomBusEthernet = 24,
	WagoSRC = 25,
	WagoSRCExtension = 26,
	WagoSRCDali = 27,
	SmiRS485 = 28,
	PhoenixModbus = 30,
	PhoenixAxl = 31,
	VelvenexModbus = 32,
	VelvenexModbusTcp = 33,
	NayaxRS232 = 34,
	OCPP = 35,
	MQTT = 36,
	MecMeter = 37,
	Renvatro = 38,

	/// <summary>
	/// Interface kinds the designer's project conversion and bus-load estimate name; CI_ names
	/// stand for the bus types above, NotDefined for an interface without a type.
	/// </summary>
	PD = 39, EIB_KNX = 40, BACNET_MSTP = 41, D_SUB = 42, SDCARD = 43, DSUB19 = 44, SDCARD19 = 45, EIB19 = 46,
	IMPULSE_INPUT = 47, MEMORYSENSOR = 48, NTC100K3990K = 49, NTC20K3380K = 50, PT1000 = 51, DDC_0_10V = 52,
	DDC_0_20MA = 53, NTC10K3380K = 54, TUNNELING = 55, ETHERNET_GATEWAY1 = 56, ETHERNET_GATEWAY2 = 57,
	GPSINT = 58, ETHERNET_INT = 59, ETHERNET_EXT = 60, M_BUS = 61, CAN1 = 62, CAN2 = 63, CAN1_EXT = 64,
	CAN2_EXT = 65, S_BUS = 66, RETROFIT = 67, RETROFIT_2 = 68, MODBUSSRV_ECOCIP_500 = 69,
	MODBUSSRV_ECOCIP_510 = 70, MODBUSSRV_ECOCIP_530 = 71, CI_Analog = 72, CI_BMeM = 73, CI_Ethernet = 74,
	CI_MQTT_Server = 75, CI_PLC = 76, CI_Serial = 77, CI_Time = 78, CI_iFoxOpc = 79, NoToken_SubInterface = 80,
	CI_Bacnet = BacnetIP, CI_MQTT = MQTT, CI_ModbusRTUMaster = ModbusRTU, CI_ModbusRTUSlave = FutusModbus,
	CI_ModbusTCPIP = ModbusIP, NONE = 254, NotDefined = 255,

	/// <summary>
	/// Interface kinds the designer's reports and order lists name.
	/// </summary>
	AnalogIP = 120, BACnet = 121, CAN = 122, COM0 = 123, ComPort = 124, ComPortRadioW = 125, ControllerA = 126,
	ETH1 = 127, ETH2 = 128, ETH3 = 129, ETH4 = 130, EmonScan = 131, Ethernet = 132, EthernetUDP = 133,
	File = 134, Firmware = 135, Gateway = 136, HiddenFirmwareDate = 137, Internal = 138, ModBusSeriel = 139,
	ModBusTcp = 140, PFC = 141, PFC100 = 142, PFC200 = 143, RS232 = 144, RS485 = 145, RS485IO = 146, SPI = 147,
	SPITerminal = 148, Serial = 149, TCP = 150, Unknown = NotDefined, VBOX = 151, WAGO_ANALOG_IN = 152,
	WAGO_ANALOG_OUT = 153, WAGO_DIGITAL_IN = 154, WAGO_DIGITAL_OUT = 155
}
/// <summary>
/// Enumerates the available attached Settings for a Communication Interface.
/// </summary>
public enum InterfaceSettingIndex : byte
{
	/// <summary>
	/// COMPort Name in Windows/Linux
	/// </summary>
	COM = 0,
	//
	// Summary:
	//     IP Address
	IP = 1,
	//
	// Summary:
	//     Port
	Port = 2,
	//
	// Summary:
	//     BaudRate
	BaudRate = 3,
	//
	// Summary:
	//     Parity
	Parity = 4,
	//
	// Summary:
	//     StartBit
	StartBit = 5,
	//
	// Summary:
	//     DataBits
	DataBits = 6,
	//
	// Summary:
	//     StopBits
	StopBits = 7,
	//
	// Summary:
	//     Device ID
	ID = 8,
	//
	// Summary:
	//     Sleep Time in msec
	SleepTime = 9,
	//
	// Summary:
	//     Auxilary Information 1
	Custom1 = 10,
	//
	// Summary:
	//     Auxilary Information 2
	Custom2 = 11,
	//
	// Summary:
	//     Auxilary Information 3
	Custom3 = 12,
	//
	// Summary:
	//     Auxilary Information 4
	Custom4 = 13,
	//
	// Summary:
	//     Auxilary Information 5
	Custom5 = 14,
	//
	// Summary:
	//     Auxilary Information 6
	Custom6 = 15,
	//
	// Summary:
	//     Auxilary Information 7
	Custom7 = 16,
	//
	// Summary:
	//     Auxilary Information 8
	Custom8 = 17,
	//
	// Summary:
	//     Auxilary Information 9
	Custom9 = 18,
	//
	// Summary:
	//     Auxilary Information 10
	Custom10 = 19,
	//
	// Summary:
	//     Timeout for send Requests
	SendTimeout = 20,
	//
	// Summary:
	//     Timeout for receive Results
	ReceiveTimeout = 21,
	//
	// Summary:
	//     Communication Encrypted Class
	TlsEncrypted = 22,
	/// <summary>
	/// Address of the device on its bus, e.g. the AMS Net ID of a Beckhoff coupler
	/// </summary>
	Address = 23,
	/// <summary>
	/// ADS index group of the Beckhoff outputs (Ausgänge)
	/// </summary>
	BeckhoffPortA = 24,
	/// <summary>
	/// ADS index group of the Beckhoff inputs (Eingänge)
	/// </summary>
	BeckhoffPortE = 25,
	//
	// Summary:
	//     Do Test communication
	TestConnection = 100,
	/// <summary>
	/// Index 150 marks information that is read only.
	/// </summary>
	ReadOnlyInfo1 = 150,

	/// <summary>
	/// The names the bus-load estimate reads the settings by.
	/// </summary>
	IS_BaudRate = BaudRate, IS_SleepTime = SleepTime, IS_TimeoutRead = ReceiveTimeout, IS_TimeoutWrite = SendTimeout
}

/// <summary>
/// How loaded an interface's bus is (the designer's bus-load estimate).
/// </summary>
public enum CommunicationInterfaceBusLoad : byte
{
	OK = 0,
	WARNING = 1,
	ERROR = 2
}
