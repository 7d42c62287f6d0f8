namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// Bit and byte-order helpers of the bus drivers. Bit 0 is the least significant bit.
/// </summary>
public static class Bits
{
	public static bool IsBitSet(long value, int bit) => ((value >> bit) & 1) != 0;

	public static bool GetBool(long value, int bit) => IsBitSet(value, bit);

	public static byte GetBit(byte value, byte bit) => (byte)((value >> bit) & 1);

	public static byte SetBit(byte value, int bit, bool set) => (byte)SetBit((long)value, bit, set);

	public static ushort SetBit(ushort value, int bit, bool set) => (ushort)SetBit((long)value, bit, set);

	public static int SetBit(int value, int bit, bool set) => (int)SetBit((long)value, bit, set);

	public static uint SetBit(uint value, int bit, bool set) => (uint)SetBit((long)value, bit, set);

	public static long SetBit(long value, int bit, bool set) => set ? value | (1L << bit) : value & ~(1L << bit);

	public static void SetBit(ref long value, int bit, bool set) => value = SetBit(value, bit, set);

	/// <summary>
	/// The two bits 4 and 5.
	/// </summary>
	public static byte Get2pos6(byte value) => (byte)((value >> 4) & 0x03);

	/// <summary>
	/// The high byte's two low bits above the low byte: a 10-bit value.
	/// </summary>
	public static int Get10from2(byte low, byte high) => ((high & 0x03) << 8) | low;

	/// <summary>
	/// The 16 bits of high and low, shifted right by shift.
	/// </summary>
	public static int Get8from2(byte low, byte high, int shift) => ((high << 8) | low) >> shift;

	public static ushort GetUshortLsbFirst(byte[] data, int offset) => (ushort)(data[offset] | (data[offset + 1] << 8));

	public static uint GetUintLsbFirst(byte[] data, int offset) => (uint)(data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16) | (data[offset + 3] << 24));

	public static void SetShortLsbFirst(byte[] data, int offset, int value)
	{
		data[offset] = (byte)value;
		data[offset + 1] = (byte)(value >> 8);
	}

	public static void SetUintLsbFirst(byte[] data, int offset, uint value)
	{
		for (int i = 0; i < 4; i++) data[offset + i] = (byte)(value >> (8 * i));
	}

	public static void SetUintMsbFirst(byte[] data, int offset, uint value)
	{
		for (int i = 0; i < 4; i++) data[offset + i] = (byte)(value >> (8 * (3 - i)));
	}
}
