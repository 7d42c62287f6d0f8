/*
 * Packet type codes for the two EnOcean framings: ESP3 types run 0 to 7 plus 10, and EVC types
 * carry explicit byte values.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets;

/// <summary>
/// Packet Type ESP3
/// </summary>
public enum ESP3PacketTypes : byte
{
	UNKNOWN,
	RADIO,
	RESPONSE,
	RADIO_SUB_TEL,
	EVENT,
	COMMON_COMMAND,
	SMART_ACK_COMMAND,
	REMOTE_MANAGE,
	RADIO_ADVANCED = 10
}
/// <summary>
/// Packet Type EVC
/// </summary>
public enum EVCPacketTypes : byte
{
	UNKNOWN = 0,
	EVC_RESPONSE = 107,
	EVC_RESPON58 = 88,
	EVC_SMACK = 108,
	EVC_RPS = 246,
	EVC_RPS_ALT = 5,
	EVC_1BS = 213,
	EVC_1BS_ALT = 6,
	EVC_4BS = 165,
	/// <summary>
	/// EVC_4BS_ALT and EVC_TEACH07 share the value 7, so a byte of 7 cast to this enum cannot tell
	/// them apart.
	/// </summary>
	EVC_4BS_ALT = 7,
	EVC_MSC = 209,
	EVC_VLD = 210,
	EVC_TEACHEDIN = 15,
	EVC_TEACHIN = byte.MaxValue,
	EVC_TEACH07 = 7,
	EVC_UTI = 212
}
