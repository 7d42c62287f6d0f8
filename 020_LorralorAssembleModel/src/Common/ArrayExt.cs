using System;
using System.Text;
using Lorralor.Assemble.Model.Communication.Modbus;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// Byte array helpers of the serializer and the drivers.
/// </summary>
public static class ArrayExt
{
	private static readonly uint[] Crc32Table = CreateCrc32Table();

	/// <summary>
	/// A new array holding a followed by b.
	/// </summary>
	public static byte[] AddByteArrays(this byte[] a, byte[] b)
	{
		byte[] result = new byte[a.Length + b.Length];
		Buffer.BlockCopy(a, 0, result, 0, a.Length);
		Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
		return result;
	}

	/// <summary>
	/// Copies the items into a new array of the given element type.
	/// </summary>
	public static Array Cast(this object[] items, Type elementType)
	{
		Array result = Array.CreateInstance(elementType, items.Length);
		for (int i = 0; i < items.Length; i++)
		{
			result.SetValue(items[i], i);
		}
		return result;
	}

	public static byte[] CopyFromByteArray(this byte[] source, int start, int length)
	{
		byte[] result = new byte[length];
		Buffer.BlockCopy(source, start, result, 0, length);
		return result;
	}

	/// <summary>
	/// Moves the first length items one place to the front; the last of them keeps its value.
	/// </summary>
	public static void ShiftLeft(byte[] array, int length)
	{
		Buffer.BlockCopy(array, 1, array, 0, length - 1);
	}

	/// <summary>
	/// Least significant byte first.
	/// </summary>
	public static byte[] ConvertUintToByteArray(uint value)
	{
		return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
	}

	/// <summary>
	/// The inverse of ConvertUintToByteArray for up to four bytes, least significant first.
	/// </summary>
	public static int ConvertByteArrayToInt(this byte[] bytes)
	{
		int value = 0;
		for (int i = bytes.Length - 1; i >= 0; i--)
		{
			value = (value << 8) | bytes[i];
		}
		return value;
	}

	/// <summary>
	/// Appends the bytes as two hex digits each, separated by blanks.
	/// </summary>
	public static void Bytes2HexString(byte[] data, int offset, int length, StringBuilder sb)
	{
		for (int i = offset; i < offset + length; i++)
		{
			sb.Append(' ').Append(data[i].ToString("X2"));
		}
	}

	/// <summary>
	/// The CRC-32 (IEEE 802.3) of length bytes from offset.
	/// </summary>
	public static uint ComputeCrc32(byte[] data, int offset, int length)
	{
		uint crc = 0xFFFFFFFF;
		for (int i = offset; i < offset + length; i++)
		{
			crc = Crc32Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
		}
		return ~crc;
	}

	private static uint[] CreateCrc32Table()
	{
		uint[] table = new uint[256];
		for (uint i = 0; i < 256; i++)
		{
			uint c = i;
			for (int k = 0; k < 8; k++)
			{
				c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			table[i] = c;
		}
		return table;
	}

	/// <summary>
	/// Writes the checksum of an SMI gateway frame into its last two bytes. The gateway's checksum
	/// rule is not known here; it is taken as the Modbus CRC-16 over the bytes before, low byte first.
	/// </summary>
	public static void ComputeCrc16SMI(byte[] frame)
	{
		byte[] crc = CrcHelper.CalculateCrc(ref frame, frame.Length - 2);
		frame[frame.Length - 2] = crc[0];
		frame[frame.Length - 1] = crc[1];
	}

	/// <summary>
	/// True when the last two bytes of the frame are its checksum (see ComputeCrc16SMI).
	/// </summary>
	public static bool CheckCrc16SMI(this byte[] frame)
	{
		return CrcHelper.CheckCrc(ref frame, frame.Length);
	}
}
