/*
 * Reads and writes a radio packet whose first seven user-data bytes carry a universal teach-in
 * request or response. ParseData runs the base parse first and then decodes those bytes into
 * properties. FillData goes the other way: it encodes the properties into UserData and only then
 * calls the base fill. Request and Response have public setters, while the other properties are
 * set only by ParseData.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{

	public class UniversalTeachIn : RadioPacket
	{

		/// <summary>
		/// None (3) marks that the packet holds no response; ParseData, FillData and ToString all
		/// test for it.
		/// </summary>
		public enum Responses : byte
		{
			Error,
			TeachedIn,
			TeachedOut,
			None = 3
		}

		public enum Requests : byte
		{
			TeachIn,
			TeachOut,
			TeachInOut,
			None = 3
		}

		private bool biDirectional;
		private bool responseExpected;
		private Requests request;
		private Responses response;
		private byte channels;
		private ushort manufacturerId;
		private byte devFunctionType;
		private byte devDeviceType;
		private byte devRadioType;

		/// <summary>
		/// The constructor only hands the raw packet to the base; the properties stay at their
		/// defaults until ParseData runs.
		/// </summary>
		public UniversalTeachIn(ESP3RawPacket rawPacket) : base(rawPacket) { }

		public bool BiDirectional
		{
			get
			{
				return this.biDirectional;
			}

			private set
			{
				this.biDirectional = value;
			}
		}

		public bool ResponseExpected
		{
			get
			{
				return this.responseExpected;
			}

			private set
			{
				this.responseExpected = value;
			}
		}

		public Requests Request
		{
			get
			{
				return this.request;
			}

			set
			{
				this.request = value;
			}
		}

		public Responses Response
		{
			get
			{
				return this.response;
			}

			set
			{
				this.response = value;
			}
		}

		public byte Channels
		{
			get
			{
				return this.channels;
			}

			private set
			{
				this.channels = value;
			}
		}

		public ushort ManufacturerId
		{
			get
			{
				return this.manufacturerId;
			}

			private set
			{
				this.manufacturerId = value;
			}
		}

		public byte DevFunctionType
		{
			get
			{
				return this.devFunctionType;
			}

			private set
			{
				this.devFunctionType = value;
			}
		}

		public byte DevDeviceType
		{
			get
			{
				return this.devDeviceType;
			}

			private set
			{
				this.devDeviceType = value;
			}
		}

		public byte DevRadioType
		{
			get
			{
				return this.devRadioType;
			}

			private set
			{
				this.devRadioType = value;
			}
		}

		protected internal override void ParseData()
		{
			base.ParseData();
			// With fewer than seven bytes every property keeps its previous value, and the enum
			// defaults are TeachIn and Error, not None.
			if (this.UserData.Length < 7)
			{
				return;
			}

			byte data1 = this.UserData[0];
			byte data2 = this.UserData[1];
			byte data3 = this.UserData[2];
			byte data4 = this.UserData[3];
			byte data5 = this.UserData[4];
			byte data6 = this.UserData[5];
			byte data7 = this.UserData[6];
			this.BiDirectional = Model.Common.Bits.IsBitSet(data1, 7);
			// ResponseExpected is true when bit 6 is clear.
			this.ResponseExpected = !Model.Common.Bits.IsBitSet(data1, 6);
			// Masking with ~0xf0 keeps the low four bits: 0 means a request, 1 means a response,
			// and any other value leaves both at None.
			byte type = (byte)(data1 & ~0xf0);
			if (type == 0)
			{
				this.Request = (Requests)Model.Common.Bits.Get2pos6(data1);
				this.Response = Responses.None;
			}
			else if (type == 1)
			{
				this.Response = (Responses)Model.Common.Bits.Get2pos6(data1);
				this.Request = Requests.None;
			}
			else
			{
				this.Request = Requests.None;
				this.Response = Responses.None;
			}

			this.Channels = data2;
			// Low byte from data3, top three bits from data4; data3 = 0x2D and data4 = 0x02 give
			// 0x22D = 557.
			this.ManufacturerId = (ushort)(data3 + ((data4 & 0x7) << 8));
			// Byte order on the wire is device type, then function type, then radio type, the
			// reverse of how ToString prints them.
			this.DevDeviceType = data5;
			this.DevFunctionType = data6;
			this.DevRadioType = data7;
		}

		protected internal override void FillData()
		{
			byte dev_radio_type = this.DevRadioType;
			byte dev_function_type = this.DevFunctionType;
			byte dev_device_type = this.DevDeviceType;
			byte data4 = (byte)((this.ManufacturerId >> 8) & 7);
			byte data3 = (byte)(this.ManufacturerId);
			byte data2 = this.Channels;
			byte data1 = 0;
			// A response code goes to bits 4 and up with the low nibble 1; Response = TeachedIn
			// and BiDirectional give 0x11, then 0x91.
			if (this.Response != Responses.None)
			{
				data1 = (byte)(((byte)this.Response << 4) + 1);
			}
			else
			{
				// A request leaves the low nibble 0; Request = None gives 0x30 before bits 6 and 7
				// are applied.
				data1 = (byte)(((byte)this.Request) << 4);
				data1 = Model.Common.Bits.SetBit(data1, 6, this.ResponseExpected);
			}

			data1 = Model.Common.Bits.SetBit(data1, 7, this.BiDirectional);
			// UserData must already hold at least seven bytes, or writing index 6 throws
			// IndexOutOfRangeException; base.FillData runs only after these bytes are written.
			this.UserData[0] = data1;
			this.UserData[1] = data2;
			this.UserData[2] = data3;
			this.UserData[3] = data4;
			this.UserData[4] = dev_device_type;
			this.UserData[5] = dev_function_type;
			this.UserData[6] = dev_radio_type;
			base.FillData();
		}

		public override string ToString()
		{
			System.Text.StringBuilder ret = new System.Text.StringBuilder(this.GetType().Name);
			ret.Append(" from ");
			ret.Append(this.SenderId);
			ret.Append(" by ");
			ret.Append(this.ManufacturerId);
			if (this.Response != Responses.None)
			{
				ret.Append(" response: ");
			}
			else if (this.ResponseExpected)
			{
				ret.Append(" response expected");
			}
			else
			{
				ret.Append(" response not expected");
			}

			if (this.BiDirectional)
			{
				ret.Append(" bi-directionally");
			}

			// A channel value of 255 is printed as all channels; any other value is printed as a
			// decimal number.
			if (this.Channels == 255)
			{
				ret.Append(" all channels");
			}
			else
			{
				ret.Append(" for the ");
				ret.Append(this.Channels);
			}

			ret.Append(" due to ");
			// Radio, function and device type are printed as two-digit hex values, while the
			// manufacturer id above is printed in decimal.
			ret.Append(this.DevRadioType.ToString("X2"));
			ret.Append('-');
			ret.Append(this.DevFunctionType.ToString("X2"));
			ret.Append('-');
			ret.Append(this.DevDeviceType.ToString("X2"));
			return ret.ToString();
		}
	}
}
