using System.Text;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// The text encoding of the serialized formats (UTF-8) and the string extensions built on it.
/// </summary>
public static class EncodingExt
{
	public static byte[] ToByteArray(this string value) => Encoding.UTF8.GetBytes(value);

	public static string ToString(byte[] bytes) => Encoding.UTF8.GetString(bytes);

	public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
}
