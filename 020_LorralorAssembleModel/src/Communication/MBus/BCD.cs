/*
 * Holds decimal digits packed two per byte in Value and converts that packing to and from strings,
 * ints and longs. The int constructor, ToInteger and ToLong treat Value[0] as the least
 * significant digit pair, and ToString prints from the last byte down. The string constructor
 * packs characters left to right starting at Value[0]. The IntValue, LongValue, DoubleValue and
 * FloatValue wrappers return 0 when the conversion throws.
 */
using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.MBus {
	/// <summary>
    /// BCD编码
    /// </summary>
    public class BCD {
		/// <summary>
		/// BCD字节数组
		/// </summary>
		public byte[] Value;

		/// <summary>
		/// 从外部的BCD码数组中初始化
		/// </summary>
		/// <param name="bcdString">BCD码数组</param>
		public BCD( string bcdString ) {
			// Only non-empty, even-length strings made entirely of '0' to '9' are accepted;
			// anything else reaches the ArgumentException below.
			bool bIsNum = !bcdString.IsNullOrEmpty() && ( bcdString.Length % 2 == 0 );
			for ( int i = 0; i < bcdString.Length; i++ ) {
				if ( ( bcdString[i] < '0' ) || ( bcdString[i] > '9' ) ) {
					bIsNum = false;
					break;
				}
			}
			if ( bIsNum ) {           //合法的BCD码
				Value = new byte[bcdString.Length / 2];
				int j = 0;
				// Each byte takes two characters, with the first in the high nibble, so "1234"
				// gives Value {0x12, 0x34}.
				for ( int i = 0; i < Value.Length; i++ ) {
					int n = bcdString[j++] - '0';
					int m = bcdString[j++] - '0';
					Value[i] = (byte)( ( n << 4 ) | m );
				}
			}
			else {
				throw new ArgumentException( nameof( bcdString ) + bcdString + " is not a valid BCD" );
			}
		}

		/// <summary>
		/// 1234转化为01 02 03 04的BCD码
		/// </summary>
		/// <param name="integer">由普通数字直接构造BCD编码</param>
		public BCD( int integer ) {
			// Counts the decimal digits and rounds up to an even count so every byte holds two; 0
			// or a negative number counts no digits and leaves Value empty.
			int tempInt = integer;
			int digits = 0;
			while ( tempInt > 0 ) {
				digits++;
				tempInt /= 10;
			}
			if ( digits % 2 != 0 ) {
				digits++;
			}
			Value = new byte[digits / 2];
			// Fills from the least significant digit, with units in the low nibble and tens in the
			// high nibble: 1234 gives {0x34, 0x12}, and 123 is padded to four digits as {0x23,
			// 0x01}.
			for ( int i = 0; i < digits / 2; i++ ) {
				int digit = integer % 10;
				integer /= 10;
				Value[i] = (byte)digit;
				digit = integer % 10;
				integer /= 10;
				Value[i] = (byte)( Value[i] | ( digit << 4 ) );
			}
		}

		/// <summary>
		/// 直接由一个BCD码数组进行构造
		/// </summary>
		/// <param name="bcd">从外部传入的BCD码数组</param>
		public BCD( byte[] bcd ) => Value = bcd;

		/// <summary>
		/// 获得BCD字符数组
		/// </summary>
		/// <returns>BCD字符数组</returns>
		public byte[] GetByteString() => this.Value;

		/// <summary>
		/// BCD解封为普通字符串，从最高字节开始逐位输出
		/// </summary>
		/// <returns>返回BCD对应的数字</returns>
		public override string ToString() {
			char[] temp = new char[GetDigits()];
			int i;
			int j = 0;
			// Walks from the last byte down to Value[0], high nibble before low, so {0x34, 0x12}
			// prints "1234".
			for ( i = Value.Length - 1; i >= 0; i-- ) {
				int tempChar = Value[i] >> 4;
				temp[j++] = (char)( ( tempChar & 0x0F ) + '0' );
				tempChar = Value[i];
				temp[j++] = (char)( ( tempChar & 0x0F ) + '0' );
			}
			return new string( temp );
		}

		/// <summary>
		/// 返回该BCD字节数组长度 乘以2，返回位数
		/// </summary>
		/// <returns>返回BCD位数</returns>
		public int GetDigits() => Value.Length * 2;

		/// <summary>
		/// 转化为整型
		/// </summary>
		/// <returns>返回整型</returns>
		public int ToInteger() {
			// Four bytes hold at most eight digits (99,999,999), which fits an int; longer arrays
			// throw.
			if ( Value.Length > 4 )
				throw new ArgumentOutOfRangeException();
			// temp is the place weight and grows tenfold after each nibble, so {0x34, 0x12} sums 4
			// + 30 + 200 + 1000 = 1234.
			int i,result = 0,temp = 1;
			for ( i = 0; i < Value.Length; i++ ) {				// 则获得其16进制数据为0x12 18 21 80其中12为最为右侧的数据
				int tempChar = Value[i];
				int tempInt = ( ( tempChar & 15 ) * temp );	    //按照BCD规则And F则取其道德最为右侧的BCD数据，然后左移位数（第几位对应左移乘以10）
				result += tempInt;
				temp *= 10;
				tempInt = ( ( tempChar >> 4 & 15 ) * temp );	//按照BCD规则Move 4位获得BCD C的编码数据，然后And F获得该位BCD的数据，然后乘以对应的权重(位置)
				result += tempInt;
				temp *= 10;
			}
			return result;
		}

		/// <summary>
		/// 转化为长整型
		/// </summary>
		/// <returns>返回长整型</returns>
		public long ToLong() {
			// Nine bytes hold at most eighteen digits, which fits a long; the walk matches
			// ToInteger.
			if ( Value.Length > 9 )
				throw new ArgumentOutOfRangeException();
			int i;
			long result = 0,temp = 1;
			for ( i = 0; i < Value.Length; i++ ) {
				ulong tempChar = Value[i];
				long tempInt = ( ( (long)tempChar & 15 ) * temp );
				result += tempInt;
				temp *= 10;
				tempInt = ( ( (long)tempChar >> 4 & 15 ) * temp );
				result += tempInt;
				temp *= 10;
			}
			return result;
		}

		/// <summary>
		/// 获得浮点值
		/// </summary>
		/// <returns>返回浮点型数据</returns>
		public double DoubleValue() {				//此转换应该无法实现数据包中 0XA5F80001的数据
			// Goes through ToInteger, so an array of more than four bytes returns 0 here instead
			// of throwing.
			try {
				return ToInteger();
			}
			catch ( System.Exception ) {
				return 0D;
			}
		}

		/// <summary>
		/// 获得浮点数值
		/// </summary>
		/// <returns>返回浮点型数据</returns>
		public float FloatValue() {
			try {
				return ToInteger();
			}
			catch ( System.Exception ) {
				return 0F;
			}
		}

		/// <summary>
		/// 获取整数值
		/// </summary>
		/// <returns>返回BCD对应的整数</returns>
		public int IntValue() {
			try {
				return ToInteger();
			}
			catch ( Exception ) {
				return 0;
			}
		}

		/// <summary>
		/// 获得长整数值
		/// </summary>
		/// <returns>返回BCD对应长整型</returns>
		public long LongValue() {
			try {
				return ToLong();
			}
			catch ( Exception ) {
				return 0;
			}
		}
	}
}
