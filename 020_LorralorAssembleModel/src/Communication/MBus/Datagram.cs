/*
 * Decodes one fixed-layout meter reading from a byte array into mode flags, unit, prefix and a
 * signed, decimal-scaled value, and stamps it with the local time. The constructor runs every
 * decoder at once. DecodeOverload must come before DecodeValue because an overload forces Value to
 * 0, and DecodePrefix must finish before RealValue is logged. Each decoder reads fixed byte
 * positions, so input shorter than the highest index read throws IndexOutOfRangeException.
 */
using Lorralor.Assemble.Model.Compatibility;
using System;

namespace Lorralor.Assemble.Model.Communication.MBus {
	/// <summary>
	/// 
	/// http://www.sigrok.org/wiki/Voltcraft_VC-280#Software_reference_documentation 
    /// </summary>
    public class Datagram {
		private readonly byte[] data;

		/// <summary>
		/// 自动档
		/// </summary>
		public bool Auto;

		/// <summary>
		/// 交流档
		/// </summary>
		public bool AC;

		/// <summary>
		/// 真有效值档
		/// </summary>
		public bool TrueRms;

		/// <summary>
		/// 串口档
		/// </summary>
		public bool RS232;

		/// <summary>
		/// 二极管
		/// </summary>
		public bool Diode;

		/// <summary>
		/// 保持档
		/// </summary>
		public bool Hold;

		/// <summary>
		/// 相对档
		/// </summary>
		public bool Delta;

		/// <summary>
		/// 声音提示档
		/// </summary>
		public bool Beep;

		/// <summary>
		/// 溢出
		/// </summary>
		public bool Overload;

		/// <summary>
		/// 前置词
		/// </summary>
		public Prefixes Prefix;

		/// <summary>
		/// 单位
		/// </summary>
		public Units Unit;

		/// <summary>
		/// 数值
		/// </summary>
		public double Value;

		/// <summary>
		/// 时间戳
		/// </summary>
		public DateTime Timestamp;

		/// <summary>
		/// 构造数据包
		/// </summary>
		/// <param name="input">数据报文</param>
		public Datagram( byte[] input ) {
			data = input;
			// Decoding runs before the timestamp is set, so a short array throws from the
			// constructor and no object is created.
			DecodeInput();
			Timestamp = DateTime.Now;
		}

		/// <summary>
		/// 解码数据
		/// </summary>
		protected void DecodeInput() {
			DecodeBits();
			DecodeUnit();
			DecodeOverload();
			DecodeValue();
			DecodePrefix();
			LogMfc.Debug( RealValue + " " + Value + " " + PrefixName + Unit );
		}

		/// <summary>
		/// 获得值啊
		/// </summary>
		/// <returns>值</returns>
		public double AskValue() => RealValue;

		/// <summary>
		/// 解码数值
		/// </summary>
		protected void DecodeValue() {
			if ( Overload ) {
				Value = 0;
			}
			else {
				// Each digit comes from two bytes: the low nibble of the odd byte becomes the high
				// half, and the low nibble of the next byte becomes the low half. The four digits
				// are weighted 1000, 100, 10 and 1, then scaled by GetFactor; for example, digits
				// 1, 2, 3, 4 with bit 3 of data[5] set give 1234 × 0.01 = 12.34.
				Value = ( ( 1000 * DecodeNumber( (byte)( ( data[1] << 4 ) | ( data[2] & 15 ) ) ) ) +
					( 100 * DecodeNumber( (byte)( ( data[3] << 4 ) | ( data[4] & 15 ) ) ) ) +
					( 10 * DecodeNumber( (byte)( ( data[5] << 4 ) | ( data[6] & 15 ) ) ) ) +
					DecodeNumber( (byte)( ( data[7] << 4 ) | ( data[8] & 15 ) ) ) )
					* GetFactor();
			}
		}

		/// <summary>
		/// 解码数字
		/// </summary>
		/// <param name="number">数</param>
		/// <returns>数字</returns>
		protected byte DecodeNumber( byte number ) {
			// Clearing bit 7 removes bit 3 of the odd byte, which GetFactor reads, so that bit
			// never changes the digit; an unmatched pattern is logged and counts as 0.
			number &= 127;
			switch ( number ) {
				case 125:
					return 0;
				case 5:
					return 1;
				case 91:
					return 2;
				case 31:
					return 3;
				case 39:
					return 4;
				case 62:
					return 5;
				case 126:
					return 6;
				case 21:
					return 7;
				case 127:
					return 8;
				case 63:
					return 9;
				default:
					LogMfc.Debug( "Invalid Number: " + number.ToString( "X" ) );
					return 0;
			}
		}

		/// <summary> 获得倍率啊
		/// </summary>
		/// <returns>倍率</returns>
		protected double GetFactor() {
			double factor = 1;
			// Bit 3 (value 8) of data[1] negates the reading, and the same bit in data[3], data[5]
			// or data[7] sets the decimal scale; if several are set, the factors multiply.
			if ( ( data[1] & 8 ) == 8 ) {
				factor *= -1;
			}

			if ( ( data[3] & 8 ) == 8 ) {
				factor *= 0.001;
			}

			if ( ( data[5] & 8 ) == 8 ) {
				factor *= 0.01;
			}

			if ( ( data[7] & 8 ) == 8 ) {
				factor *= 0.1;
			}

			return factor;
		}

		/// <summary>
		/// 解码位
		/// </summary>
		protected void DecodeBits() {
			RS232 = GetBit( 0,0 );
			Auto = GetBit( 0,1 );
			TrueRms = GetBit( 0,2 );
			AC = GetBit( 0,3 );
			Diode = GetBit( 9,0 );
			Beep = GetBit( 10,0 );
			Hold = GetBit( 11,0 );
			Delta = GetBit( 11,1 );
		}

		/// <summary>
		/// 获取bit啊
		/// </summary>
		/// <param name="_byte">字节</param>
		/// <param name="_bit">位啊</param>
		/// <returns>读取的bit</returns>
		protected bool GetBit( byte _byte,byte _bit ) {
			// For example, GetBit(11, 1) tests mask 0x02 in data[11].
			byte bit = (byte)( 1 << _bit );
			return ( data[_byte] & bit ) == bit;
		}

		/// <summary> 解码单位啊
		/// </summary>
		protected void DecodeUnit() {
			// The first matching bit wins, in this order; if none match, Unit keeps its current
			// value, which is the enum default for a new object.
			if ( GetBit( 11,3 ) ) {
				Unit = Units.FARAD;
			}
			else if ( GetBit( 11,2 ) ) {
				Unit = Units.OHM;
			}
			else if ( GetBit( 12,3 ) ) {
				Unit = Units.AMPERE;
			}
			else if ( GetBit( 12,1 ) ) {
				Unit = Units.HERTZ;
			}
			else if ( GetBit( 12,2 ) ) {
				Unit = Units.VOLT;
			}
			else if ( GetBit( 10,2 ) ) {
				Unit = Units.PERCENTAGE;
			}
			else {
				LogMfc.Debug( "Unknown Unit" );
			}
		}

		/// <summary>
		/// 解码前置词
		/// </summary>
		protected void DecodePrefix() {
			// The first matching bit wins; no match gives Prefixes.None.
			if ( GetBit( 9,2 ) ) {
				Prefix = Prefixes.Nano;
			}
			else if ( GetBit( 9,3 ) ) {
				Prefix = Prefixes.Micro;
			}
			else if ( GetBit( 10,3 ) ) {
				Prefix = Prefixes.Milli;
			}
			else if ( GetBit( 9,1 ) ) {
				Prefix = Prefixes.Kilo;
			}
			else if ( GetBit( 10,1 ) ) {
				Prefix = Prefixes.Mega;
			}
			else {
				Prefix = Prefixes.None;
			}
		}

		/// <summary> 解码溢出啊
		/// </summary>
		protected void DecodeOverload() => Overload = ( ( ( ( ( data[3] & 7 ) == 7 ) && ( ( data[4] & 15 ) == 13 ) ) && ( ( data[5] & 7 ) == 6 ) ) && ( ( data[6] & 15 ) == 8 ) );
		/// <summary>
		/// Reports Value before the prefix factor is applied.
		/// </summary>
		public override string ToString() => "Datagram Value: " + Value.ToString();

		/// <summary>
		/// 获取单位的名称啊
		/// </summary>
		/// <param name="unit">单位</param>
		/// <returns>单位string</returns>
		public static string GetUnitName( Units unit) {
			// Any unit not listed returns "?".
			switch ( unit ) {
				case Units.AMPERE:
					return "A";
				case Units.FARAD:
					return "F";
				case Units.DEGREE_CELSIUS:
					return "℃";
				case Units.HERTZ:
					return "Hz";
				case Units.OHM:
					return "Ω";
				case Units.PERCENTAGE:
					return "%";
				case Units.VOLT:
					return "V";
				default:
					return "?";
			}
		}

		/// <summary>
		/// 获得前置词名称
		/// </summary>
		public string PrefixName {
			get {
				// A Prefix value outside the listed cases returns "?".
				switch ( Prefix ) {
					case Prefixes.Nano:
						return "n";
					case Prefixes.Micro:
						return "μ";
					case Prefixes.Milli:
						return "m";
					case Prefixes.None:
						return "";
					case Prefixes.Kilo:
						return "k";
					case Prefixes.Mega:
						return "M";
					default:
						return "?";
				}
			}
		}

		/// <summary>
		/// 获取前置词倍率啊
		/// </summary>
		/// <returns>前置词倍率</returns>
		public double GetPrefixFactor() => Math.Pow( 10D,(double)Prefix );

		/// <summary>
		/// 获得真值啊
		/// </summary>
		public double RealValue => Value * GetPrefixFactor();
	}
}
