/*
 * Carries one charge-point record: transaction, meter readings, start and stop times, prices,
 * card-check settings, and live values such as state of charge and power. It writes the record in
 * layout version 7 and reads any layout from 1 to 7. The constructor sets markers for values not
 * yet known: MinValue times, duration -1, an empty Guid and status -1. Serialize writes the fields
 * in a fixed order. DeSerialize reads the same order and uses the version byte to decide which
 * trailing fields are present.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
	public class ChargePointPortData : ISerializeMfc
	{
		private ChargePointDataType _dataType;

		private Guid _transactionId;

		private string _name;

		private int _connectorId;

		private string _cardNumber;

		private long _meterStart;

		private long _meterStop;

		private DateTime _startTime;

		private DateTime _stopTime;

		private int _chargeDuration;

		private bool _cardCheckActive;

		private bool _currentChargeRelease;

		private double _chargePrice;

		private byte _checkType;

		private bool _stopWithCard;

		private long _chargeAmount;

		private byte _soc;

		private int _currentPowerW;

		private long _meterValue;

		private int _alarmMinutes;

		private double _priceInclTax;

		private ChargePointUnitTypes _unitType;

		private bool _trace;

		/// <summary>
		/// The layout version that Serialize writes; DeSerialize handles 1 through 7.
		/// </summary>
		private readonly byte _serializeVersion = 7;

		public ChargePointDataType DataType
		{
			get
			{
				return _dataType;
			}
			set
			{
				_dataType = value;
			}
		}

		public Guid TransactionId
		{
			get
			{
				return _transactionId;
			}
			set
			{
				_transactionId = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public int ConnectorId
		{
			get
			{
				return _connectorId;
			}
			set
			{
				_connectorId = value;
			}
		}

		/// <summary>
		/// Starts at -1 from the constructor and is read only from streams of version 2 or later.
		/// </summary>
		public int Status { get; set; }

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

		public long MeterStart
		{
			get
			{
				return _meterStart;
			}
			set
			{
				_meterStart = value;
			}
		}

		public long MeterStop
		{
			get
			{
				return _meterStop;
			}
			set
			{
				_meterStop = value;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				_startTime = value;
			}
		}

		public DateTime StopTime
		{
			get
			{
				return _stopTime;
			}
			set
			{
				_stopTime = value;
			}
		}

		public int ChargeDuration
		{
			get
			{
				return _chargeDuration;
			}
			set
			{
				_chargeDuration = value;
			}
		}

		public bool CardCheckActive
		{
			get
			{
				return _cardCheckActive;
			}
			set
			{
				_cardCheckActive = value;
			}
		}

		public bool CurrentChargeRelease
		{
			get
			{
				return _currentChargeRelease;
			}
			set
			{
				_currentChargeRelease = value;
			}
		}

		public double ChargePrice
		{
			get
			{
				return _chargePrice;
			}
			set
			{
				_chargePrice = value;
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

		public bool StopWithCard
		{
			get
			{
				return _stopWithCard;
			}
			set
			{
				_stopWithCard = value;
			}
		}

		public long ChargeAmount
		{
			get
			{
				return _chargeAmount;
			}
			set
			{
				_chargeAmount = value;
			}
		}

		public byte SOC
		{
			get
			{
				return _soc;
			}
			set
			{
				_soc = value;
			}
		}

		public int CurrentPowerW
		{
			get
			{
				return _currentPowerW;
			}
			set
			{
				_currentPowerW = value;
			}
		}

		public long MeterValue
		{
			get
			{
				return _meterValue;
			}
			set
			{
				_meterValue = value;
			}
		}

		public int AlarmMinutes
		{
			get
			{
				return _alarmMinutes;
			}
			set
			{
				_alarmMinutes = value;
			}
		}

		public double PriceInclTax
		{
			get
			{
				return _priceInclTax;
			}
			set
			{
				_priceInclTax = value;
			}
		}

		public ChargePointUnitTypes UnitType
		{
			get
			{
				return _unitType;
			}
			set
			{
				_unitType = value;
			}
		}

		public bool Trace
		{
			get
			{
				return _trace;
			}
			set
			{
				_trace = value;
			}
		}

		public ChargePointPortData()
		{
			DataType = ChargePointDataType.Init;
			StartTime = DateTime.MinValue;
			StopTime = DateTime.MinValue;
			ChargeDuration = -1;
			TransactionId = Guid.Empty;
			Status = -1;
		}

		public void LogDebugInfo()
		{
			// Logs only some of the properties; Name, ConnectorId, the meter value and the live
			// values are left out.
			LogMfc.Debug(string.Format("ChargePointData: DataType: {0}, TransactionId: {1} , Status: {2}, CardNumber: {3}, CurrentChargeRelease: {4}, MeterStart: {5}, MeterStop: {6}, StartTime: {7}, StopTime: {8}, ChargePrice: {9}, CardCheckActive: {10}, CheckType: {11}, StopWithCard: {12}", DataType, TransactionId, Status, CardNumber, CurrentChargeRelease, MeterStart, MeterStop, StartTime, StopTime, ChargePrice, CardCheckActive, CheckType, StopWithCard));
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			stream.WriteByte(_serializeVersion);
			// DataType goes out through SerializeByte but is read back in DeSerialize as one raw
			// byte, so both sides must stay one byte wide.
			stream.Write(serializer.SerializeByte((byte)DataType));
			// The Guid is stored as text, and DeSerialize rebuilds it with new Guid(string), which
			// throws on text that is not a valid Guid.
			stream.Write(serializer.SerializeString(TransactionId.ToString()));
			stream.Write(serializer.SerializeString(Name));
			stream.Write(serializer.SerializeInt(ConnectorId));
			stream.Write(serializer.SerializeString(CardNumber));
			stream.Write(serializer.SerializeLong(MeterStart));
			stream.Write(serializer.SerializeLong(MeterStop));
			// Times are stored as Ticks only, so the DateTimeKind is not kept; MinValue
			// round-trips as 0 ticks.
			stream.Write(serializer.SerializeLong(StartTime.Ticks));
			stream.Write(serializer.SerializeLong(StopTime.Ticks));
			stream.Write(serializer.SerializeInt(AlarmMinutes));
			stream.Write(serializer.SerializeDouble(PriceInclTax));
			stream.Write(serializer.SerializeDouble(ChargePrice));
			stream.Write(serializer.SerializeByte((byte)UnitType));
			stream.Write(serializer.SerializeBool(CardCheckActive));
			stream.Write(serializer.SerializeBool(CurrentChargeRelease));
			stream.Write(serializer.SerializeInt(Status));
			stream.WriteByte(CheckType);
			stream.Write(serializer.SerializeBool(StopWithCard));
			// Layout 7 writes ChargeDuration as an int, while versions 5 and 6 stored it as a
			// long.
			stream.Write(serializer.SerializeInt(ChargeDuration));
			stream.Write(serializer.SerializeBool(Trace));
			stream.Write(serializer.SerializeLong(ChargeAmount));
			stream.Write(serializer.SerializeByte(SOC));
			stream.Write(serializer.SerializeInt(CurrentPowerW));
			stream.Write(serializer.SerializeLong(MeterValue));
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			byte b = (byte)stream.ReadByte();
			switch (b)
			{
			// The default case is listed first but applies only to versions 0 and 8 or higher.
			default:
				throw new NotSupportedException("DeSerialize: SerializeVersion is not supported: " + b);
			case 7:
			case 6:
			case 5:
			case 4:
			case 3:
			case 2:
			case 1:
				// At end of stream ReadByte returns -1, which the byte cast turns into 255.
				DataType = (ChargePointDataType)(byte)stream.ReadByte();
				TransactionId = new Guid(serializer.DeSerializeString(stream));
				Name = serializer.DeSerializeString(stream);
				ConnectorId = serializer.DeSerializeInt(stream);
				CardNumber = serializer.DeSerializeString(stream);
				MeterStart = serializer.DeSerializeLong(stream);
				MeterStop = serializer.DeSerializeLong(stream);
				StartTime = new DateTime(serializer.DeSerializeLong(stream));
				StopTime = new DateTime(serializer.DeSerializeLong(stream));
				AlarmMinutes = serializer.DeSerializeInt(stream);
				PriceInclTax = serializer.DeSerializeDouble(stream);
				ChargePrice = serializer.DeSerializeDouble(stream);
				UnitType = (ChargePointUnitTypes)(byte)stream.ReadByte();
				CardCheckActive = serializer.DeSerializeBool(stream);
				CurrentChargeRelease = serializer.DeSerializeBool(stream);
				// Each later version appends fields. E.g. a version 3 stream reads Status and
				// CheckType but leaves StopWithCard, ChargeDuration and the later values as they
				// were.
				if (b >= 2)
				{
					Status = serializer.DeSerializeInt(stream);
				}
				if (b >= 3)
				{
					CheckType = (byte)stream.ReadByte();
				}
				if (b >= 4)
				{
					StopWithCard = serializer.DeSerializeBool(stream);
				}
				// Version 7 reads the current layout, with ChargeDuration as an int and the power
				// value in full.
				if (b >= 7)
				{
					ChargeDuration = serializer.DeSerializeInt(stream);
					Trace = serializer.DeSerializeBool(stream);
					ChargeAmount = serializer.DeSerializeLong(stream);
					SOC = (byte)stream.ReadByte();
					CurrentPowerW = serializer.DeSerializeInt(stream);
					MeterValue = serializer.DeSerializeLong(stream);
				}
				else
				{
					if (b >= 5)
					{
						// Versions 5 and 6 stored the duration as a long, so it is narrowed to int
						// here.
						ChargeDuration = (int)serializer.DeSerializeLong(stream);
					}
					if (b >= 6)
					{
						Trace = serializer.DeSerializeBool(stream);
						ChargeAmount = serializer.DeSerializeLong(stream);
						SOC = (byte)stream.ReadByte();
						// Version 6 stored power as an unsigned 16-bit value, scaled by 1000 here,
						// e.g. a stored 11 becomes 11000.
						CurrentPowerW = serializer.DeSerializeUshort(stream) * 1000;
					}
					// Streams older than version 7 carry no meter value, so MeterValue is set to
					// -1.
					MeterValue = -1L;
				}
				break;
			}
		}
	}
}
