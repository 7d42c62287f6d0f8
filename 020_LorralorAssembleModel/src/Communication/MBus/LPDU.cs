using Lorralor.Assemble.Model.Compatibility;
using System;

namespace Lorralor.Assemble.Model.Communication.MBus {
	/// <summary>
	/// LPDU 
    /// </summary>
    public class LPDU {
		public enum MSG_TYPE { SIMPLE_CHAR = 1,SHORT_MSG = 2,CTR_MSG = 3,LONG_MSG = 4,UNKNOWN = 5 }

		public const byte MSG_OK = 0xE5;        //简单字符帧 
		public const byte MSG_LONG = 0x68;      //长度字符帧
		public const byte MSG_SHORT = 0x10;      //短帧特征字符啊

		public const byte MSG_END = 0x16;
		/// <summary>What Parse returns for a frame it accepted.</summary>
		public const string LPDU_OK = "";


		public const int CMD_RESET = 0x53;    //初始化序列
		public const int CI_RESET = 0x50;    //重置链路
		public const int CMD_INIT = 0x40;    //初始化从站
		public const int CMD_RD1 = 0x7B;     //请求1级数据
		public const int CMD_RD2 = 0x5B;    //请求2级数据
		private MSG_TYPE type;
		public byte CField;              //控制域 
		public static byte[] STARTZEICHEN = { MSG_OK,MSG_LONG,MSG_SHORT };  //起始字符
		public short CiField;              //应用层CI
		public byte AField;              //地址域
		public short Length;             //数据长度
		public short Checksum;           //校验和
		public int CiMode;

		protected byte[] RecvData;

		protected int ApduStart,ApduLength;
		private bool pduOk;

		/// <summary>
		/// 构造LPDU
		/// </summary>
		/// <param name="lpdu">数据帧报文</param>
		public LPDU( byte[] lpdu ) {
			// Nothing is parsed here; the getters throw until Parse has succeeded.
			RecvData = lpdu;
			pduOk = false;
		}

		/// <summary>
		/// 取应用层指针啊
		/// </summary>
		/// <returns>应用层报文</returns>
		public ByteBuffer GetAPDU() {
			if ( !pduOk ) {
				throw new Exception( "PDU not Review!" );
			}
			else {
				return new ByteBuffer( RecvData,ApduStart,ApduLength );
			}
		}

		/// <summary>
		/// Field Address啊
		/// </summary>
		/// <returns>地址域</returns>
		public byte GetAField() {
			if ( !pduOk ) {
				throw new Exception( "PDU not Review!" );
			}
			else {
				return AField;
			}
		}

		/// <summary>
		/// Control Field 与 Function Code
		/// </summary>
		/// <returns>控制域与功能码</returns>
		public byte GetCField() {
			if ( !pduOk ) {
				throw new Exception( "PDU not Review!" );
			}
			else {
				return CField;
			}
		}

		/// <summary>
		/// 获取消息类型啊
		/// </summary>
		/// <returns>消息类型</returns>
		public MSG_TYPE GetMsgType() {
			if ( !pduOk ) {
				throw new Exception( "PDU not Review!" );
			}
			else {
				return type;
			}
		}

		/// <summary>
		///  报文解析啊
		/// </summary>
		/// <returns>解析的结果啊</returns>
		public string Parse() {
			string message;
			int i;
			// Cleared first so that a failed re-parse locks the getters again; failures return a
			// message instead of throwing.
			pduOk = false;
			switch ( RecvData[0] ) {               //检查类型，是短帧还是长帧帧,数据包起始码为68H
				case MSG_LONG:
					type = MSG_TYPE.LONG_MSG;
					if ( RecvData[3] != MSG_LONG ) {	//不正确的长度字符帧，起始码需要两个数据重复啊
						return "Invalid Start Zeichen";
					}
					else if ( ( i = RecvData[1] ) != RecvData.Length - 6 ) {	//数据包长度不符啊
						return "Reported Telegram Length [" + i + "] - but received (hex) " + RecvData.Length + " byte TL";
					}
					else if ( i != RecvData[2] ) {	//CI报文中的长度字段两个帧长度字段不符
						return "Bytes Count don't fit";
					}
					else {
						// here we have a "Long" frame 长度字符帧
						CField = RecvData[4];		//C域：控制域 Cfield
						AField = RecvData[5];		//A域：地址域 Address
						// L counts C, A and the payload, so the payload after A is L-2 bytes and
						// starts at index 6.
						ApduLength = i - 2;			//应用层长度 APDU Length ApduLength   -2 表示从控制域开始到应用数据单元结束的长度
						ApduStart = 6;				//应用层开始  APDU Start ApduStart   为6位即CI和应用层数据开始；
					}
					break;
				case MSG_SHORT:
					type = MSG_TYPE.SHORT_MSG;				//短帧类型报文
					CField = RecvData[1];					//C域：控制域
					AField = RecvData[2];					//A域：地址域
					// ApduStart is not set and keeps any earlier value; GetAPDU returns a
					// zero-length window.
					ApduLength = 0;
					break;
				case MSG_OK:
					type = MSG_TYPE.SIMPLE_CHAR;			//简单确认字符
					if ( RecvData.Length > 1 ) {
						return "SimpleChar: Length should be 1";	//报文长度为0-1位字节 char
					}
					else {
						break;
					}
				default:
					type = MSG_TYPE.UNKNOWN;
					return "Invalid Start Zeichen"; //不正确的类型解析，既不是长报文；也不是短报文，也不是MsgOk简单字符
			}
			// Runs for any frame type that is long enough, so byte 6 of a short frame is read as
			// CI too. Unlisted CI values keep mode 1.
			CiMode = 1;
			if ( RecvData.Length >= 7 ) {
				CiField = RecvData[6];
				switch ( CiField ) {					//CI域为应用层报文信息
					case 0x70:
					case 0x71:
					case 0x72:
					case 0x73:
						CiMode = 1;
						break;         // long header 
					case 0x76:
					case 0x77:
						CiMode = 2;
						break;
					default:
						break;
				}
			}

			pduOk = true;
			message = "";
			return message;
		}

		/// <summary>
		/// 输出信息帧啊
		/// </summary>
		/// <returns>报文内容的16进制格式</returns>
		public new string ToString() => Util.ComposeHexStringFromByteArray( RecvData );
	}
}
