using System.Text;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports.Extensions;
using static Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets.UniversalTeachIn;

namespace Lorralor.Assemble.Model.Communication.EnOcean.common
{
	/// <summary>
	/// Different classes for EnOcean answer packages.
	/// Classes with special properties and helper functions.
	/// </summary>
	public class AnswerPacket
	{
		#region Member
		/// <summary>
		/// Base for reply telegrams. The payload is UserData, sized by each derived class.
		/// </summary>
		private EnoceanRadioTypes _radioType;
		/// <summary>
		/// Gets the type of the radio.
		/// </summary>
		/// <value>
		/// The type of the radio.
		/// </value>
		public EnoceanRadioTypes RadioType
		{
			get{return _radioType;}
		}

		/// <summary>
		/// Sets the type of the radio.
		/// </summary>
		/// <param name="radioType">Type of the radio.</param>
		private void SetRadioType(EnoceanRadioTypes radioType)
		{
			this._radioType=radioType;
		}

		private byte[] _userData;

		/// <summary>
		/// Gets or sets the user data.
		/// </summary>
		/// <value>
		/// The user data.
		/// </value>
		public byte[] UserData
		{
			get{return _userData;}
			set{_userData=value;}
		}
		/// <summary>
		/// Indicates that answer paket shall signal smack.
		/// </summary>
		private bool _sendSMACK;
		/// <summary>
		/// Gets or sets a value indicating whether [send smack].
		/// </summary>
		/// <value>
		/// The send smack.
		/// </value>
		public bool SendSMACK
		{
			get{return _sendSMACK;}
			protected set{_sendSMACK=value;}
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="AnswerPacket"/> class.
		/// </summary>
		/// <param name="radioType">Type of the radio.</param>
		public AnswerPacket(EnoceanRadioTypes radioType)
		{
			SetRadioType(radioType);
		}


		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Requires UserData to be non-null, since its length is read.
			StringBuilder sb=new StringBuilder("EnOcean[");
			if (this.SendSMACK)
				sb.Append("SMACK_");
			sb.Append(RadioType.ToString());
			sb.Append(']');
			ArrayExt.Bytes2HexString(UserData,0,UserData.Length,sb);
			return sb.ToString();
		}
	}

	/// <summary>
	/// Answer packet with data fields for 4 bytes data (used for 4BS telegrams).
	/// Standard size for 4Bytes Telegrams: 4 bytes data.
	/// </summary>
	public class AnswerPacket4BS : AnswerPacket
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnswerPacket4BS"/> class.
		/// </summary>
		/// <param name="radioType">Type of the radio.</param>
		public AnswerPacket4BS(EnoceanRadioTypes radioType):
			base(radioType)
		{
			// The 4BS payload is always 4 bytes. Db0 is the last array byte and Db3 the first, so
			// the index order is reversed.
			UserData=new byte[4];
		}

		/// <summary>
		/// Gets or sets the Databyte0.
		/// </summary>
		/// <value>
		/// The data byte0.
		/// </value>
		public byte Db0
		{
			get { return this.UserData[3]; }
			set { this.UserData[3] = value; }
		}
		/// <summary>
		/// Gets or sets the Databyte1.
		/// </summary>
		/// <value>
		/// The Databyte1.
		/// </value>
		public byte Db1
		{
			get { return this.UserData[2]; }
			set { this.UserData[2] = value; }
		}
		/// <summary>
		/// Gets or sets the Databyte2.
		/// </summary>
		/// <value>
		/// The Databyte2.
		/// </value>
		public byte Db2
		{
			get { return this.UserData[1]; }
			set { this.UserData[1] = value; }
		}
		/// <summary>
		/// Gets or sets the Databyte3.
		/// </summary>
		/// <value>
		/// The Databyte3.
		/// </value>
		public byte Db3
		{
			get { return this.UserData[0]; }
			set { this.UserData[0] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is data.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is data; otherwise, <c>false</c>.
		/// </value>
		public bool IsData
		{
			// Bit 3 of Db0, which is UserData[3].
			get { return Bits.IsBitSet(Db0,3); }
			set { Db0 = Bits.SetBit(Db0,3,value); }
		}
	}

	/// <summary>
	/// Answer packet with UTE (Universal Teach In Extended) packet data fields including the header fields for EnOcean.
	/// </summary>
	public class AnswerPacketUTE : AnswerPacket
	{
		private bool _BiDirectional;
		private bool _ResponseExpected;
		private Requests _request;
		private Responses _response;
		private byte _attachedChannel;
		private ushort _manufacturerID;
		private byte _devFunctionType;
		private byte _devDeviceType;
		private byte _devRadioType;


		/// <summary>
		/// Initializes a new instance of the <see cref="AnswerPacketUTE"/> class.
		/// </summary>
		public AnswerPacketUTE():
			base(EnoceanRadioTypes.RadioUTI_D4)
		{
			// Seven bytes: command byte, channel, two manufacturer-id bytes, then type, function
			// and radio type.
			UserData=new byte[7];
		}

		#region Member
		/// <summary>
		/// Gets or sets a value indicating whether [bi directional].
		/// </summary>
		/// <value>
		///   <c>true</c> if [bi directional]; otherwise, <c>false</c>.
		/// </value>
		public bool BiDirectional
		{
			get{return _BiDirectional;}
			set{_BiDirectional=value;}
		}
		/// <summary>
		/// Gets or sets a value indicating whether [response expected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [response expected]; otherwise, <c>false</c>.
		/// </value>
		public bool ResponseExpected
		{
			get{return _ResponseExpected;}
			set{_ResponseExpected=value;}
		}
		/// <summary>
		/// Gets or sets the request.
		/// </summary>
		/// <value>
		/// The request.
		/// </value>
		public Requests Request
		{
			get{return _request;}
			set{_request=value;}
		}
		/// <summary>
		/// Gets or sets the response.
		/// </summary>
		/// <value>
		/// The response.
		/// </value>
		public Responses Response
		{
			get{return _response;}
			set{_response=value;}
		}
		/// <summary>
		/// Gets the channel attached.
		/// </summary>
		/// <value>
		/// The overall channels attached at the receiver.
		/// </value>
		public byte Channels
		{
			get{return _attachedChannel;}
		}
		private void SetChannels(byte channels)
		{
			_attachedChannel=channels;
		}
		/// <summary>
		/// Gets or sets the manucaturer identifier.
		/// </summary>
		/// <value>
		/// The manucaturer identifier.
		/// </value>
		public ushort ManucaturerId
		{
			get{return _manufacturerID;}
			set{_manufacturerID=value;}
		}
		/// <summary>
		/// Gets or sets the type of the device function.
		/// </summary>
		/// <value>
		/// The type of the device function (FUNC) EEP Manual pg. 25).
		/// </value>
		public byte DevFunctionType
		{
			get{return _devFunctionType;}
			set{_devFunctionType=value;}
		}
		/// <summary>
		/// Gets or sets the type of the device.
		/// </summary>
		/// <value>
		/// The type of the device (TYPE).
		/// </value>
		public byte DevDeviceType
		{
			get{return _devDeviceType;}
			set{_devDeviceType=value;}
		}
		/// <summary>
		/// Gets or sets the type of the device radio.
		/// </summary>
		/// <value>
		/// The type of the device radio (RORG) see EEP Manual pg. 21.
		/// </value>
		public byte DevRadioType
		{
			get{return _devRadioType;}
			set{_devRadioType=value;}
		}
		#endregion//Member

		/// <summary>
		/// Parses the data and sets all member field accordingly.
		/// </summary>
		public void ParseData()
		{
			// With fewer than 7 bytes, all fields keep their previous values.
			if (UserData.Length<7) return;

			byte cb = UserData[0];//CommandByte
			byte channel;
			byte data1 = UserData[1];//Channel
			byte data2 = UserData[2];
			byte data3 = UserData[3];
			byte data4 = UserData[4];
			byte data5 = UserData[5];
			byte data6 = UserData[6];

			// Bit 7 set means bidirectional. Bit 6 is inverted: a clear bit means a response is
			// expected.
			BiDirectional = Bits.IsBitSet(cb,7);
			ResponseExpected = !Bits.IsBitSet(cb,6);
			// The low nibble selects the command: 0 is a request, 1 is a response, and any other
			// value leaves both as None.
			channel = (byte) (cb & 0xF);
			if (channel==0x00)      // 0x0 (Request = 0)
			{
				Request = (Requests)Bits.Get2pos6(cb);
				Response = Responses.None;
			}
			else if (channel==0x01) // 0x1 (Answer, Response = 0)
			{
				Response=(Responses)Bits.Get2pos6(cb);
				Request=Requests.None;
			}
			else
			{
				Request=Requests.None;
				Response=Responses.None;
			}

			SetChannels(data1);
			// The manufacturer id is 11 bits: data2 is the low byte and the low 3 bits of data3
			// are the high bits. For example, data2 0x2A and data3 0x05 give 0x52A.
			ManucaturerId = (ushort) (data2 + ((data3 & 0x7) << 8));
			// Byte 4 goes to DevDeviceType and byte 5 to DevFunctionType. FillData writes the same
			// positions back.
			DevDeviceType = data4;
			DevFunctionType = data5;
			DevRadioType = data6;
		}

		/// <summary>
		/// Fills the data into the UserData field.
		/// </summary>
		public void FillData()
		{
			// Requires UserData to have at least 7 bytes; otherwise the writes below throw an
			// index exception.
			byte cb;
			byte data1;
			byte data2;
			byte data3;


			byte radiotype = DevRadioType;
			byte type = DevFunctionType;
			// Despite the local names, byte 4 receives DevDeviceType and byte 5 receives
			// DevFunctionType, the same positions ParseData reads.
			byte func = DevDeviceType;
			// Only the upper 3 bits of the 11-bit id are kept. Higher bits of ManucaturerId are
			// dropped.
			data3 = (byte) ((ManucaturerId >> 8) & 0x7);
			data2 = (byte) ManucaturerId;
			data1 = Channels;

			//Set Command Byte
			if (Response!=Responses.None)
				cb = (byte)(((byte)Response<<4)+1);
			else
			{
				cb = (byte) ((byte)Request<<4);
				cb=Bits.SetBit(cb,6,ResponseExpected);
			}
			// Bit 7 is set last so that it is applied on both the request and the response path.
			cb=Bits.SetBit(cb,7,BiDirectional);

			UserData[0] = cb;
			UserData[1] = data1;
			UserData[2] = data2;
			UserData[3] = data3;
			UserData[4] = func;
			UserData[5] = type;
			UserData[6] = radiotype;
		}


		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(GetType().Name );

			sb.Append("[Id: ");
			sb.Append(ManucaturerId);

			if (Response!=Responses.None) //UTE Response
				sb.Append(" response");
			else
			{
				if (ResponseExpected)
					sb.Append(" request");
				else
					sb.Append(" unidirectional");
			}

			if (BiDirectional) //UTE Bi-direction
				sb.Append(", bidirectional");

			// 0xFF is shown as all channels.
			if (this.Channels==0xFF)
				sb.Append(", all Channels");
			else
			{
				sb.Append(", Channel: ");
				sb.Append(this.Channels);
			}

			sb.Append("; EEP: ");
			sb.Append(DevRadioType.ToString("X2"));
			sb.Append('-');
			sb.Append(DevFunctionType.ToString("X2"));
			sb.Append('-');
			sb.Append(DevDeviceType.ToString("X2"));
			return sb.ToString();
		}
	}

	/// <summary>
	/// Answer packet with individual VLD data field.
	/// </summary>
	public class AnswerPacketVLD : AnswerPacket
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnswerPacketVLD"/> class.
		/// </summary>
		/// <param name="length">The length.</param>
		/// <param name="sendSMACK">The send smack.</param>
		public AnswerPacketVLD(int length,bool sendSMACK):
			base(EnoceanRadioTypes.RadioVLD_D2)
		{

			// The length is taken as given. A negative length throws when the array is created.
			UserData=new byte[length];
			this.SendSMACK=sendSMACK;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AnswerPacketVLD"/> class.
		/// </summary>
		/// <param name="length">The length.</param>
		public AnswerPacketVLD(int length):
			this(length,false)
		{
		}
	}
}
