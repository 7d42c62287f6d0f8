using System;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// Options to chose the shown result messages.
/// </summary>
[Flags]
public enum ResultTypes : byte
{
	/// <summary>
	/// Filter to show no messages.
	/// </summary>
	NONE = 1,
	/// <summary>
	/// Filter to show only information messages.
	/// </summary>
	INFO = 2,
	/// <summary>
	/// Filter to show only warning messages.
	/// </summary>
	WARNING = 4,
	/// <summary>
	/// Filter to show only error messages.
	/// </summary>
	ERROR = 8,
	/// <summary>
	/// Filter to show only alarm messages.
	/// </summary>
	ALARM = 0x10,
	/// <summary>
	/// Filter to show only port messages.
	/// </summary>
	PORTMESSAGE = 0x20,
	/// <summary>
	/// Out of numeric order; 0x80 is the highest single-bit flag and is part of SUMMARY, which sets
	/// all bits.
	/// </summary>
	MAINPLANDUE = 0x80,
	/// <summary>
	/// Filter to show only trace messages.
	/// </summary>
	TRACE = 0x40,
	/// <summary>
	/// Filter to show all messages.
	/// </summary>
	ALL = 0,
	/// <summary>
	/// Filter to show all messages.
	/// </summary>
	SUMMARY = byte.MaxValue,
	/// <summary>
	/// A result whose type is not decided; as 0 it passes every filter.
	/// </summary>
	Undefined = 0
}
