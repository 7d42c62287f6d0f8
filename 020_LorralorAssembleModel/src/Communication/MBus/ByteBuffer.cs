namespace Lorralor.Assemble.Model.Communication.MBus {
	/// <summary>
	/// 字节缓冲区
	/// </summary>
	public class ByteBuffer {
		/// <summary>
		/// Reads a window of an array it does not copy; positions are absolute indexes into that
		/// array.
		/// </summary>
		private readonly byte[] data1;
		private readonly int start1;
		private readonly int offset1;
		private int position;

		/// <summary>
		/// 构造一个bytebuffer类
		/// </summary>
		/// <param name="data">数据</param>
		/// <param name="s">位置</param>
		/// <param name="l">长度</param>
		public ByteBuffer( byte[] data,int s,int l ) {
			data1 = data;
			start1 = s;
			offset1 = l;
			position = s;
		}

		/// <summary>
		/// 当前指针位置
		/// </summary>
		/// <returns>相对起始位置的偏移</returns>
		public int Position() => position - start1;

		/// <summary>
		/// 数据长度
		/// </summary>
		/// <returns>数据的查看长度</returns>
		public int Length() => offset1;

		/// <summary>
		/// 获取当前字节
		/// </summary>
		/// <returns>当前指针位置的内容</returns>
		public byte Get() {
			// No bounds check against the length; reading past it throws from the array indexer.
			position++;
			return data1[position - 1];
		}

		/// <summary>
		/// 获得短整型
		/// </summary>
		/// <returns>对应的短整型数据</returns>
		public short GetShort() {
			byte[] tempShort = new byte[2];
			tempShort[0] = Get();
			tempShort[1] = Get();
			// Little-endian: bytes 0x34, 0x12 give 0x1234. Values of 0x8000 and up wrap negative
			// in the short cast.
			return (short)( tempShort[1] * 256 + tempShort[0] );
		}

		/// <summary>
		/// 获取整型
		/// </summary>
		/// <returns>对应的整形数据</returns>
		public int GetInt() {
			int tempInt = 0;
			byte[] temp = new byte[4];
			temp[0] = Get();
			temp[1] = Get();
			temp[2] = Get();
			temp[3] = Get();
			int i;
			for ( i = 0; i < 4; i++ ) {
				// Also little-endian: temp[3] ends up in the top byte, so 01 02 03 04 gives
				// 0x04030201.
				tempInt |= ( temp[3 - i] & 255 ) << ( i << 3 );
			}
			return tempInt;
		}
	}
}
