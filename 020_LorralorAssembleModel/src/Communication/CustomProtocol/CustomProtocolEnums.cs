using System;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol;

/// <summary>
/// The value 2 is unused; enum values may be stored in configuration, so existing numbers must stay
/// fixed.
/// </summary>
public enum ByteOrders : byte
{
    Low_Byte_First,
    High_Byte_First,
    /// <summary>
    /// String(Oct) of Bytes "0A0B0C"
    /// </summary>
    HexStringOfBytes = 3,
    /// <summary>
    /// Decimal String "17359020" => 0B 0C 0D 0E
    /// </summary>
    StringDecimal,
    /// <summary>
    /// Hex String "0B0C0D0E" => 0B 0C 0D 0E
    /// </summary>
    StringHex,
    /// <summary>
    /// ASCII String "AABBCCDD" => 41 41 42 42 43 43 44 44
    /// </summary>
    StringAscii,
    /// <summary>
    /// Unicode String "ABCD" => 00 41 00 42 00 43 00 44
    /// </summary>
    StringUnicodeNT,
    /// <summary>
    /// ASCII String with Delimiter "AABBCCDD" => 41 41 00 42 42 00 43 43 00 44 44 00
    /// </summary>
    StringAsciiDelimited,
    /// <summary>
    /// Read n-Bytes from Buffer and convert to Bits => 0x00,0x01,0x00,0x01,0x00,0x00,0x00,0x01
    /// </summary>
    BoolBytes,
    /// <summary>
    /// Flexible Length Hex String "0B0C0D0E" => 0B 0C 0D 0E
    /// </summary>
    FlexString,
    /// <summary>
    /// Flexible Length Hex String "0B0C0D0E" => 0B 0C 0D 0E + Return reset String
    /// </summary>
    FlexStringReset = 11,
    /// <summary>
    /// Ekey specific protocoll: Serial number is stored in flash as 3 Bytes and shown / sent as 5 Byte decimal string
    /// </summary>
    EkeySerial2Address = 101,
    /// <summary>
    /// Ekey specific protocoll: LSB of the FingerCode raised 4 times
    /// </summary>
    EkeyFingerCode,
    /// <summary>
    /// Ekey specific protocoll: Packed Command for relais and key led byte
    /// </summary>
    EkeyRelaisCode,
    /// <summary>
    /// Generate Checksum for Water26 Commands
    /// </summary>
    ChecksumWater26
}
/// <summary>
/// The same enum name exists in several namespaces; qualify the name when more than one is
/// imported.
/// </summary>
public enum ConnectionTypes
{
	None = 0,
	Ethernet,
	Serial
}
