namespace Lorralor.Assemble.Model.Communication.Dali;

/// <summary>
/// The Connectiontype to the Dali Bus
/// </summary>
public enum ConnectionTypes
{
	None = 0,
	TCP,
	RS232
}
/// <summary>
/// None is ushort.MaxValue and DirectArcPower is 999, both outside the 0 to 254 command range.
/// </summary>
public enum DaliCommandNumber : ushort
{
	None = ushort.MaxValue,
	DirectArcPower = 999,
	Off = 0,
	Up,
	Down,
	StepUp,
	StepDown,
	RecallMaxLevel,
	RecallMinLevel,
	StepDownAndOff,
	OnAndStepUp,
	/// <summary>
	/// Scene, group add and group remove commands each take 16 consecutive numbers starting at 16,
	/// 96 and 112.
	/// </summary>
	GoToScene0 = 16,
	GoToScene1,
	GoToScene2,
	GoToScene3,
	GoToScene4,
	GoToScene5,
	GoToScene6,
	GoToScene7,
	GoToScene8,
	GoToScene9,
	GoToScene10,
	GoToScene11,
	GoToScene12,
	GoToScene13,
	GoToScene14,
	GoToScene15,
	AddToGroup0 = 96,
	AddToGroup1,
	AddToGroup2,
	AddToGroup3,
	AddToGroup4,
	AddToGroup5,
	AddToGroup6,
	AddToGroup7,
	AddToGroup8,
	AddToGroup9,
	AddToGroup10,
	AddToGroup11,
	AddToGroup12,
	AddToGroup13,
	AddToGroup14,
	AddToGroup15,
	RemoveFromGroup0 = 112,
	RemoveFromGroup1,
	RemoveFromGroup2,
	RemoveFromGroup3,
	RemoveFromGroup4,
	RemoveFromGroup5,
	RemoveFromGroup6,
	RemoveFromGroup7,
	RemoveFromGroup8,
	RemoveFromGroup9,
	RemoveFromGroup10,
	RemoveFromGroup11,
	RemoveFromGroup12,
	RemoveFromGroup13,
	RemoveFromGroup14,
	RemoveFromGroup15,
	QueryStatus = 144,
	QueryLampFailure = 146,
	QueryActualLevel = 160,
	Cmd200 = 200,
	Cmd205 = 205,
	Cmd206 = 206,
	Cmd210 = 210,
	Cmd254 = 254
}
/// <summary>
/// The protocol type constants.
/// </summary>
public enum DaliProtocolTypes : byte
{
	/// <summary>
	/// The standardized 8 Bit answer.
	/// </summary>
	DALIStandardAnswer8Bit = 2,
	/// <summary>
	/// The standardized 16 Bit commands.
	/// </summary>
	DALIStandard16Bit,
	/// <summary>
	/// The extended 25 Bit commands.
	/// </summary>
	eDALI25Bit
}
