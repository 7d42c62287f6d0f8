namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// Flags to indicate the state of null value processing.
/// </summary>
public enum NullReasons : byte
{
	/// <summary>
	/// No null, has value
	/// </summary>
	HasValue = byte.MaxValue,
	/// <summary>
	/// No input, is default
	/// </summary>
	Initial = 0,
	/// <summary>
	/// The missing input.
	/// </summary>
	NoInputSensor = 1,
	/// <summary>
	/// The missing result from input.
	/// </summary>
	NoInputResult = 2,
	/// <summary>
	/// The missing result from output.
	/// </summary>
	NoOutputResult = 3,
	/// <summary>
	/// The missing arguments.
	/// </summary>
	MissingArguments = 4,
	/// <summary>
	/// The sensor result is to great or to low.
	/// </summary>
	OutOfRange = 5,
	/// <summary>
	/// The result from input is failed.
	/// </summary>
	CommunicationError = 6,
	/// <summary>
	/// The conversion of result failed.
	/// </summary>
	ConversionError = 7,
	/// <summary>
	/// The output is deactivated
	/// </summary>
	OutOfOrder = 8,
	/// <summary>
	/// The config is invalid
	/// </summary>
	ConfigError = 9,
	/// <summary>
	/// string value
	/// </summary>
	String,
	/// <summary>
	/// The reasons the ports and drivers give beyond the general ones, numbered on from 11.
	/// </summary>
	None,
	Undefined,
	NoValue,
	Missing,
	NotAvailable,
	Invalid,
	Error,
	TimeoutError,
	DivisionByZero,
	Locked,
	Reset,
	SetPin,
	Defined,
	Hide,
	BLANK,
	Value,
	FUNCTION,
	DoesNotExists,
	NotSelected,
	NotSended,
	ReadingEntry,
	ParameterInvalid,
	IllegalPortValue,
	IllegalPhysicalResult,
	NoValidAnswer,
	MaxPos,
	MinNeg,
	NullOutInvalid,
	NullOutStackOvFlow,
	WrongInputLengthError,
	WrongInputMerkError,
	WaitingDataOrUnitIsNotActive,
	NoMakeupAir,
	InvalidValueAsResource,
	EnOnll,
	glInaktiv,
	gtICS,
	vnt23
}
