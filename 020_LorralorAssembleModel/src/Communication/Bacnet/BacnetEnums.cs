using System;

namespace Lorralor.Assemble.Model.Communication.Bacnet;

/// <summary>
/// Values are the BACnet standard object type numbers, so they have gaps.
/// </summary>
public enum BacnetObjectType : uint
{
	Analog_Input = 0u,
	Analog_Output = 1u,
	Analog_Value = 2u,
	Binary_Input = 3u,
	Binary_Output = 4u,
	Binary_Value = 5u,
	Device = 8u,
	Multi_State_Input = 13u,
	Multi_State_Output = 14u,
	Multi_State_Value = 19u,
	Integer_Value = 45u
}
/// <summary>
/// BACnet priorities run from 1 (highest) to 16; there is no level 0.
/// </summary>
public enum BacnetPriority : byte
{
	Level1 = 1,
	Level2,
	Level3,
	Level4,
	Level5,
	Level6,
	Level7,
	Level8,
	Level9,
	Level10,
	Level11,
	Level12,
	Level13,
	Level14,
	Level15,
	Level16
}
/// <summary>
/// Values are the standard BACnet property identifiers.
/// </summary>
public enum BacnetPropertyID : ushort
{
	/// <summary>
	/// Identifier for the object name
	/// </summary>
	OBJECT_NAME = 77,
	/// <summary>
	/// The value of the the Present Value property
	/// </summary>
	PRESENT_VALUE = 85,
	/// <summary>
	/// Priority Array
	/// </summary>
	PRIORITY_ARRAY = 87
}
/// <summary>
/// Options combine bitwise, for example REQUIRED | WRITEABLE = 6.
/// </summary>
[Flags]
public enum BacnetPropertyOptions : uint
{
	NONE = 0u,
	OPTIONAL = 1u,
	REQUIRED = 2u,
	WRITEABLE = 4u
}
public enum ConnectionTypes
{
	None = 0,
	IP
}
