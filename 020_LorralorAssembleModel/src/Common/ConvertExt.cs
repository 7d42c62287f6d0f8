using System;
using System.Globalization;
using System.Text;
using System.Windows.Media;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// Conversions between bytes, text, numbers and colours used by the serializer and the drivers.
/// </summary>
public static class ConvertExt
{
	public static string ToBase64(byte[] bytes, int length) => Convert.ToBase64String(bytes, 0, length);

	public static byte[] FromBase64(string base64) => Convert.FromBase64String(base64);

	public static double GetTotalSeconds(this TimeSpan span) => span.TotalSeconds;

	/// <summary>
	/// Hex digits with an optional "0x" prefix, e.g. "0x1A2B" or "1a2b".
	/// </summary>
	public static bool TryParseHexUInt(string text, out uint value)
	{
		return uint.TryParse(StripHexPrefix(text), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
	}

	public static bool TryParseHexULong(string text, out ulong value)
	{
		return ulong.TryParse(StripHexPrefix(text), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
	}

	public static string ToDecimalString(this byte[] bytes) => ToDecimalString(bytes, bytes.Length);

	/// <summary>
	/// The first length bytes as decimal numbers separated by blanks, e.g. "1 2 255".
	/// </summary>
	public static string ToDecimalString(this byte[] bytes, int length)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < length && i < bytes.Length; i++)
		{
			if (i > 0) sb.Append(' ');
			sb.Append(bytes[i]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// DateTime ticks as local date and time with milliseconds.
	/// </summary>
	public static string Ticks2String(long ticks) => new DateTime(ticks).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

	/// <summary>
	/// A colour as 0xAARRGGBB.
	/// </summary>
	public static uint Color2UInt(Color color) => ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;

	public static Color UIntToColor(uint value) => Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);

	private static string StripHexPrefix(string text)
	{
		if (text == null) return null;
		text = text.Trim();
		return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? text.Substring(2) : text;
	}
}
