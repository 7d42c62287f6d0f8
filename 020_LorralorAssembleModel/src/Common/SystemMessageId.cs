namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// The system message ids to use on printing messages with the system message service.
/// </summary>
public enum SystemMessageId
{
	/// <summary>
	/// All messages.
	/// </summary>
	All = -1,
	/// <summary>
	/// None.
	/// </summary>
	None = 1,
	/// <summary>
	/// Trace prints.
	/// </summary>
	Trace = 2,
	/// <summary>
	/// The port message is off.
	/// </summary>
	PortMessageOffValue = 0,
	/// <summary>
	/// The port message is on.
	/// </summary>
	PortMessageOnValue = 100,
	/// <summary>
	/// The port message value has changed
	/// </summary>
	PortMessageRaisedValue = 200,
	/// <summary>
	/// Messages from 1001
	/// </summary>
	SaveDataOfType = 1001,
	/// <summary>
	/// Ids fall into ranges by thousand, and codes ending in 5xx within a range mark errors, such
	/// as 1501 to 1517.
	/// </summary>
	LoadDataOfType = 1002,
	Started = 1003,
	Stopped = 1004,
	SaveDataOfTypeFailed = 1005,
	LoadDataOfTypeFailed = 1006,
	SchemaStopping = 1009,
	SchemaRestarting = 1010,
	SchemaStarted = 1011,
	/// <summary>
	/// Messages from 1301
	/// </summary>
	ObjectInactive = 1302,
	/// <summary>
	/// Messages from 1501
	/// </summary>
	ComPortMissing = 1501,
	LoadConfigPackError = 1502,
	CommandQueueCommandError = 1506,
	LogicProcessorStartWorkerError = 1507,
	SchemaStartError = 1508,
	SchemaStopError = 1509,
	PollingError = 1510,
	LoadError = 1511,
	OutOfMemory = 1513,
	UnkownError = 1517,
	/// <summary>
	/// Messages from 2001
	/// </summary>
	InitializePort = 2001,
	CurrentPortValue = 2002,
	UnInitializePort = 2003,
	ResetOutput = 2004,
	InitializePortError = 2501,
	InvalidPortType = 2502,
	PortGetValueFailed = 2504,
	PortSetValueFailed = 2505,
	PortComputeValueFailed = 2506,
	/// <summary>
	/// Messages from 3001
	/// </summary>
	SendDataOfType = 3001,
	Connected = 3002,
	Disconnected = 3003,
	ControlSystemConnected = 3004,
	SendDataOfTypeFailed = 3301,
	ReceiveDataFailed = 3302,
	NoVersionReceived = 3501,
	ClientCantConnect = 3502,
	ConnectSkipped = 3503,
	ControlSystemNotConnected = 3901,
	/// <summary>
	/// Codes in the 4300 and 4500 ranges continue the 3xxx communication series without their own
	/// summary.
	/// </summary>
	RTCOutOfOrder = 4301,
	DataRepairedByCRC = 4303,
	CantConnect = 4501,
	/// <summary>
	/// Messages from 5001
	/// </summary>
	ComPortConnected = 5002,
	ComPortSlow = 5301,
	ComPortTimeout = 5302,
	ComPortCommandRetries = 5303,
	ComPortByteSkipped = 5304,
	ComPortDisconnected = 5501,
	ComPortCommandError = 5502,
	/// <summary>
	/// Messages from 6001
	/// </summary>
	Changed = 6001,
	ValueOutOfRange = 6301,
	InputNotConnected = 6302,
	OutputNotConnected = 6303,
	SensorNotConnected = 6304,
	AddressOutOfRange = 6501,
	RecursiveOperation = 6502,
	/// <summary>
	/// Messages from 6501 report configuration and computation errors.
	/// </summary>
	DividedZero = 6503,
	ConfigPackLoaderFBNotFound = 6504,
	ConfigPackLoaderPortNotFound = 6505,
	ConfigPackLoaderConnectorNotFound = 6506,
	ConfigPackLoaderConnectionNotFound = 6507,
	ConfigPackLoaderInvalidProperty = 6508,
	InvalidVersionReceived = 6510,
	/// <summary>
	/// The runtime also names messages by their number, and the schema start and stop messages by
	/// what they report.
	/// </summary>
	S1001 = SaveDataOfType,
	S1002 = LoadDataOfType,
	S1005 = SaveDataOfTypeFailed,
	S1006 = LoadDataOfTypeFailed,
	S1011 = SchemaStarted,
	S1511 = LoadError,
	S4303 = DataRepairedByCRC,
	SchemaStops = SchemaStopping,
	SchemaReload = SchemaRestarting,
	SchemaStopped = Stopped,
	LoadSchemaFailed = LoadConfigPackError,
	/// <summary>
	/// A message that is only its text.
	/// </summary>
	sngString = None,
	/// <summary>
	/// The link's names (MySocketThread, ProcessDataClientBase) for the messages above.
	/// </summary>
	ConnectionSendingData = SendDataOfType,
	ConnectionReceivingData = ReceiveDataFailed,
	DataProcessSch4800 = InvalidVersionReceived,
	/// <summary>
	/// The designer's bus simulator: a second initialization, an unknown module, a port configuration
	/// it does not simulate.
	/// </summary>
	COMPORT_ALREADY_INITIALIZED = 2510,
	MODUL_UNKNOWN = 2511,
	UNKOWN_PORTCONFIG = 2512
}
