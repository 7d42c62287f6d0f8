/*
 * Holds the card-check values that a port collects, and writes them to a stream in a versioned
 * binary layout. Serialize always writes version 2: a version byte, then the card number, the
 * validity flag, the device id and a raw check-type byte. DeSerialize reads the version byte first
 * and picks the field set, so a version 1 stream leaves CheckType at its current value.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
	public class CardCheckPortData : ISerializeMfc
	{
		private string _cardNumber;

		private bool _cardIsValid;

		private short _deviceId;

		private byte _checkType;

		/// <summary>
		/// Version byte that Serialize writes first; DeSerialize accepts 1 and 2 and rejects
		/// anything else.
		/// </summary>
		private readonly byte _serializeVersion = 2;

		public string CardNumber
		{
			get
			{
				return _cardNumber;
			}
			set
			{
				_cardNumber = value;
			}
		}

		public bool CardIsValid
		{
			get
			{
				return _cardIsValid;
			}
			set
			{
				_cardIsValid = value;
			}
		}

		public short DeviceId
		{
			get
			{
				return _deviceId;
			}
			set
			{
				_deviceId = value;
			}
		}

		public byte CheckType
		{
			get
			{
				return _checkType;
			}
			set
			{
				_checkType = value;
			}
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			stream.WriteByte(_serializeVersion);
			stream.Write(serializer.SerializeString(CardNumber));
			stream.Write(serializer.SerializeBool(CardIsValid));
			stream.Write(serializer.SerializeShort(DeviceId));
			// CheckType goes out as one raw byte, not through the serializer, and is read back the
			// same way.
			stream.WriteByte(CheckType);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			byte b = (byte)stream.ReadByte();
			switch (b)
			{
			case 1:
				CardNumber = serializer.DeSerializeString(stream);
				CardIsValid = serializer.DeSerializeBool(stream);
				// The device id is read as unsigned and cast to short, so stored values above
				// 32767 come back negative, e.g. 65535 becomes -1.
				DeviceId = (short)serializer.DeSerializeUshort(stream);
				return;
			case 2:
				CardNumber = serializer.DeSerializeString(stream);
				CardIsValid = serializer.DeSerializeBool(stream);
				DeviceId = (short)serializer.DeSerializeUshort(stream);
				// At end of stream ReadByte returns -1, and the cast turns that into 255.
				CheckType = (byte)stream.ReadByte();
				return;
			}
			throw new NotSupportedException("DeSerialize: SerializeVersion is not supported: " + b);
		}
	}
}
