/*
 * Decodes a four-byte teach-in telegram read through IParseData4 into function type, device type,
 * manufacturer id, learn type and learn state, and builds the matching answer. The constructor
 * extracts every field once from Db3 to Db0 and keeps the request, because CreateAnswer and
 * ToString read it again later. CreateAnswer echoes the request's identifying bytes and encodes
 * the caller's verdict in Db0.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.common;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
	public class TeachIn
	{
		public enum LearnStati : byte
		{
			Query,
			Result
		}

		public enum LearnTypes : byte
		{
			BROADCAST,
			DIRECT
		}

		public enum EepResults : byte
		{
			NotSupported,
			Supported
		}

		public enum LearnResults : byte
		{
			Ignored,
			Stored
		}

		private byte functionType;
		private byte deviceType;
		private ushort manufacturerId;
		private LearnTypes learnType;
		private LearnStati learnState;
		private IParseData4 request;

		public TeachIn(IParseData4 request)
		{
			this.Request = request;
			// Function type is the top six bits of Db3, e.g. Db3 = 0x09 gives 2.
			this.FunctionType = (byte)(request.Db3 >> 2);
			// Device type adds the low two bits of Db3, shifted left by four, to the top five bits
			// of Db2; Db3 = 0x09 and Db2 = 0x08 give (1 << 4) + 1 = 17.
			this.DeviceType = (byte)(((request.Db3 & 3) << 4) + (request.Db2 >> 3));
			// Db1 is the low byte and the low three bits of Db2 the high part, so the id stays
			// below 2048; Db2 = 0x0A and Db1 = 0x2D give 2 * 256 + 45 = 557.
			this.ManufacturerId = (ushort)(request.Db1 + 256 * (request.Db2 & 7));
			// Bit 7 of Db0 selects DIRECT over BROADCAST, and bit 5 selects Result over Query.
			this.LearnType = Model.Common.Bits.IsBitSet(request.Db0, 7) ? LearnTypes.DIRECT : LearnTypes.BROADCAST;
			this.LearnState = Model.Common.Bits.IsBitSet(request.Db0, 5) ? LearnStati.Result : LearnStati.Query;
		}

		public byte FunctionType
		{
			get
			{
				return this.functionType;
			}

			private set
			{
				this.functionType = value;
			}
		}

		public byte DeviceType
		{
			get
			{
				return this.deviceType;
			}

			private set
			{
				this.deviceType = value;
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

		public LearnTypes LearnType
		{
			get
			{
				return this.learnType;
			}

			private set
			{
				this.learnType = value;
			}
		}

		public LearnStati LearnState
		{
			get
			{
				return this.learnState;
			}

			private set
			{
				this.learnState = value;
			}
		}

		private global::Lorralor.Assemble.Model.Communication.EnOcean.common.IParseData4 Request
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

		/// <summary>
		/// Db3 to Db1 are copied from the request, so the answer carries the same function, device
		/// and manufacturer bits; Db0 always gets bits 7 and 4 set, with bit 6 meaning the EEP is
		/// supported and bit 5 meaning the device was stored.
		/// </summary>
		public AnswerPacket4BS CreateAnswer(EepResults eepResult, LearnResults learnResult)
		{
			AnswerPacket4BS ret = new AnswerPacket4BS(Request.RadioType);
			ret.Db3 = Request.Db3;
			ret.Db2 = Request.Db2;
			ret.Db1 = Request.Db1;
			ret.IsData = false;
			ret.Db0 = Model.Common.Bits.SetBit(ret.Db0, 7, true);
			ret.Db0 = Model.Common.Bits.SetBit(ret.Db0, 6, eepResult == EepResults.Supported);
			ret.Db0 = Model.Common.Bits.SetBit(ret.Db0, 5, learnResult == LearnResults.Stored);
			ret.Db0 = Model.Common.Bits.SetBit(ret.Db0, 4, true);
			return ret;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder("4BS ");
			sb.Append(this.Request.RadioType);
			sb.Append('-');
			sb.Append(this.FunctionType.ToString("X2"));
			sb.Append('-');
			sb.Append(this.DeviceType.ToString("X2"));
			sb.Append(" manufacturer ");
			// X3 pads the id to at least three hex digits, which always suffices because it never
			// exceeds 0x7FF.
			sb.Append(this.ManufacturerId.ToString("X3"));
			sb.Append(", LearnType = ");
			sb.Append(this.LearnType);
			sb.Append(", LearnState = ");
			sb.Append(this.LearnState);
			return sb.ToString();
		}
	}
}
