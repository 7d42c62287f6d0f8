/*
 * Builds byte sequences in big-endian order on top of a MemoryStream and offers static helpers to
 * read big-endian integers from arrays, compare arrays and hash them. Add methods write at the
 * stream's current position, and Array returns a copy of the whole content. ToString, Equals and
 * GetHashCode all work on the full contents.
 */
using System.IO;
using System.Text;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils
{
	public class ByteArray
	{
		private MemoryStream array;

		public ByteArray(int capacity)
		{
			array = new MemoryStream(capacity);
		}

		/// <summary>
		/// A MemoryStream built over an existing array cannot grow, so writes overwrite it from
		/// index 0 and throw NotSupportedException once they pass its length.
		/// </summary>
		public ByteArray(byte[] array)
		{
			this.array = new MemoryStream(array);
		}

		public static uint GetUint(byte[] bytes, int ind)
		{
			// The byte at ind is the most significant; {0x01, 0x02, 0x03, 0x04} gives 0x01020304,
			// and ind + 3 must be inside the array.
			return ((uint)bytes[ind]) << 24 | ((uint)bytes[ind + 1]) << 16 | ((uint)bytes[ind + 2]) << 8 | ((uint)bytes[ind + 3]);
		}

		public static short GetShort(byte[] bytes, int pos)
		{
			// Bytes 0xFF, 0xFE form 0xFFFE, and the cast to short turns it into -2.
			return (short)(bytes[pos] << 8 | bytes[pos + 1]);
		}

		public virtual void AddShort(short i)
		{
			// The high byte is written first; -2 is written as 0xFF, 0xFE because only the low
			// eight bits of each shifted value survive the byte cast.
			array.WriteByte((byte)((int)((uint)i >> 8)));
			array.WriteByte((byte)i);
		}

		public virtual void AddUshort(ushort i)
		{
			array.WriteByte((byte)((int)((uint)i >> 8)));
			array.WriteByte((byte)i);
		}

		public static byte[] FromUint(uint i)
		{
			var ret = new byte[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i };
			return ret;
		}

		public virtual void AddUInt(uint i)
		{
			byte[] bytes = FromUint(i);
			array.Write(bytes, 0, bytes.Length);
		}

		public virtual void AddBytes(byte[] bytes)
		{
			array.Write(bytes, 0, bytes.Length);
		}

		public virtual void AddByte(byte b)
		{
			array.WriteByte(b);
		}

		public virtual byte[] Array
		{
			get
			{
				return array.ToArray();
			}
		}

		public static int GetHashCode(byte[] bytes)
		{
			int retval = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				// Each byte shifts earlier ones four bits left, so {1, 2} gives 18; with long
				// arrays the oldest bits overflow out of the int.
				retval = (retval << 4) + bytes[i];
			}

			return retval;
		}

		public static bool GetEquals(byte[] a1, byte[] a2)
		{
			// This catches the same instance and the case where both arrays are null.
			if (a1 == a2)
			{
				return true;
			}

			if (a1 == null || a2 == null)
			{
				return false;
			}

			if (a1.Length != a2.Length)
			{
				return false;
			}

			for (int i = 0; i < a1.Length; i++)
			{
				if (a1[i] != a2[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Get a string representation.
		/// </summary>

		public override string ToString()
		{
			StringBuilder result = new StringBuilder("[");
			// Reading from position 0 leaves Position at the end, so a later Add call appends
			// after the existing content; {1, 2} prints as "[01 , 02 ]".
			array.Position = 0;
			for (int i = 0; i < array.Length; i++)
			{
				if (i != 0)
				{
					result.Append(", ");
				}

				result.Append(string.Format("{0:X2} ", array.ReadByte()));
			}

			result.Append(']');
			return result.ToString();
		}

		/// <summary>
		/// Test for equality.
		/// </summary>
		/// 
		/// <param name="obj">
		/// The byte array to test the equality of this string with.
		/// </param>
		/// 
		/// <returns>
		/// <code>true</code> iff this strings are equal item for item.
		/// </returns>

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// A raw byte array and another ByteArray are both compared by content; any other type
			// gives false.
			if (obj is byte[])
			{
				return GetEquals(array.ToArray(), (byte[])obj);
			}
			else if (obj is ByteArray)
			{
				return GetEquals(array.ToArray(), ((ByteArray)obj).array.ToArray());
			}
			return false;
		}

		public override int GetHashCode()
		{
			// The same content hash as the static overload is used, so equal contents give equal
			// hashes.
			return GetHashCode(array.ToArray());
		}
	}
}
