/*
 * Describes the value settings of a connector: value type, current value, minimum, maximum,
 * decimal places, and flags that control whether limits and type may change. Constructors first
 * apply type-specific default limits, then apply the caller's limits only when
 * CanChangeCurrentTypeLimits allows it. Changing ValueType resets the limits for the fixed-limit
 * types. Serialize always writes version 2, while DeSerialize reads version 1 or 2, and version 2
 * adds IsModeActive at the end.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Serializer;

    public class PortConnectorValues : ICloneable, ISerializeMfc
    {
        public bool IsModeActive;
        private PortConnectorValueTypes valueType;
        public DoubleN Value;
        public double Min;
        public double Max;
        public byte DecimalPlaces;
        
		/// <summary>
		/// The parameterless constructor creates a Number with its default limits.
		/// </summary>
		public PortConnectorValues() : this(PortConnectorValueTypes.Number)
		{
		}
        /// <summary>
        /// Field initializers run before any constructor body, so CanChangeLimits is already true
        /// when the constructors check it.
        /// </summary>
        public bool CanChangeLimits = true;
        public bool CanChangeValueType = true;
        private byte m_iSerVersion = 2;

        public PortConnectorValues( PortConnectorValueTypes valueType )
		{
			// Limits are set before `valueType` is stored, so this path goes through
			// SetInitialLimits rather than the property setter.
			SetInitialLimits( valueType );
			this.valueType = valueType;
		}
		public PortConnectorValues( PortConnectorValueTypes valueType, double min, double max ) : this( valueType )
		{
            // Caller limits are ignored for fixed-limit types: (Boolean, 5, 10) keeps Min 0 and
            // Max 100.
            if (CanChangeCurrentTypeLimits())
            {
                this.Min = min;
                this.Max = max;
            }
		}
		public PortConnectorValues( PortConnectorValueTypes valueType, byte decimalPlaces ) : this( valueType )
		{
			if(CanChangeCurrentTypeLimits())
				this.DecimalPlaces = decimalPlaces;
		}
		public PortConnectorValues( PortConnectorValueTypes valueType, byte decimalPlaces, double min, double max ) : this( valueType )
		{
            if (CanChangeCurrentTypeLimits())
            {
                this.Min = min;
                this.Max = max;
                this.DecimalPlaces = decimalPlaces;
            }
		}
		//copy construcktor
		public PortConnectorValues( PortConnectorValues old )
		{
			DecimalPlaces = old.DecimalPlaces;
			Min = old.Min;
			Max = old.Max;
			IsModeActive = old.IsModeActive;
			CanChangeLimits = old.CanChangeLimits;
			CanChangeValueType = old.CanChangeValueType;
			Value = old.Value;
			valueType = old.ValueType;
		}

		/// <summary>
		/// TimeRange converts only to TimeRange, and every other pair is allowed: Number to String
		/// gives true, TimeRange to Number gives false.
		/// </summary>
		public static bool CanConvert( PortConnectorValueTypes vtSource, PortConnectorValueTypes vtSink )
		{
			if( vtSource == vtSink)
				return true;
			if( vtSource == PortConnectorValueTypes.TimeRange && vtSink != PortConnectorValueTypes.TimeRange)
				return false;
			if( vtSink == PortConnectorValueTypes.TimeRange && vtSource != PortConnectorValueTypes.TimeRange)
				return false;
			return true;
		}


		/// <summary>
		/// Number gets three decimals and the Int32 range; other types go through SetFixedLimits.
		/// </summary>
		public void SetInitialLimits( PortConnectorValueTypes valueType )
		{
			if( valueType == PortConnectorValueTypes.Number )
			{
				DecimalPlaces = 3;
				Min = Int32.MinValue;
				Max = Int32.MaxValue;
			}
			else
				SetFixedLimits( valueType );
		}


		/// <summary>
		/// Types without a case here, such as Number or LinkOnly, leave DecimalPlaces, Min and Max
		/// unchanged.
		/// </summary>
		public void SetFixedLimits( PortConnectorValueTypes valueType )
		{
			switch( valueType )
			{
				case PortConnectorValueTypes.Boolean :
					DecimalPlaces = 0;
					Min = 0;
					Max = 100;
					break;
				case PortConnectorValueTypes.TimeRange:
					DecimalPlaces = 0;
					Min = 100000000;
					Max = 823592359;
					break;
				case PortConnectorValueTypes.String :
					DecimalPlaces = 0;
					Min = 0;
					Max = 200;
					break;
			}
		}

		public PortConnectorValueTypes ValueType
		{
			get{return valueType;}
			// Calls SetFixedLimits, not SetInitialLimits, so switching from Boolean to Number
			// keeps Min 0, Max 100 and 0 decimals.
			set
			{
				if( value != valueType )
				{
					SetFixedLimits( value );
					valueType = value;
				}
			}
		}

		/// <summary>
		/// Ueberprueft ob das Aendern der Werte der Variable moeglich ist
		/// </summary>
		/// <returns>true, wenn das Aendern der Werte moeglich ist, false wenn nicht</returns>
		public bool CanChangeCurrentTypeLimits()
		{
			// Boolean, LinkOnly, String and TimeRange always return false, whatever
			// CanChangeLimits says; other types follow that flag.
			if( ValueType == PortConnectorValueTypes.Boolean
				|| ValueType == PortConnectorValueTypes.LinkOnly
				|| ValueType == PortConnectorValueTypes.String
				|| ValueType == PortConnectorValueTypes.TimeRange)
				return false;
			else
				return CanChangeLimits;
		}



		//---------------------------------------------------------------------------------------------
		// ISerializeMfc Implementation
		//---------------------------------------------------------------------------------------------
		public void Serialize( SerializeMfc serializer, Stream stream )
		{
            // Write order: version, type, value, min, max, decimals, CanChangeLimits,
            // CanChangeValueType, IsModeActive; DeSerialize_IDCommon reads the middle fields in
            // the same order.
            stream.WriteByte( this.m_iSerVersion );
			serializer.Serialize( stream, ValueType );

			Value.Serialize( serializer, stream );

            StreamExtension.Write(stream, serializer.SerializeDouble(this.Min));
            StreamExtension.Write(stream, serializer.SerializeDouble(Max));

			stream.WriteByte( DecimalPlaces );
			stream.WriteByte( serializer.SerializeBoolToByte( CanChangeLimits  ) );
			stream.WriteByte( serializer.SerializeBoolToByte( CanChangeValueType ) );

			stream.WriteByte( serializer.SerializeBoolToByte( IsModeActive ) );


		}
		public void DeSerialize( SerializeMfc serializer, Stream stream )
		{
			byte iVersion = (byte)stream.ReadByte();
			// Version 1 has no IsModeActive byte, so that field keeps its current value; any other
			// version throws.
			switch ( iVersion )
			{
				case ( 2 ):
					this.DeSerialize_ID1( serializer, stream );
					this.IsModeActive = serializer.DeSerializeBool( stream );
					break;
				case ( 1 ):
					this.DeSerialize_ID1( serializer, stream );
					break;
				default:
					throw new NotSupportedException( "Unbekannte Version für PortConnectorValues.DeSerialize:" + iVersion.ToString() );
			}
		}

		private void DeSerialize_ID1( SerializeMfc serializer, Stream stream )
		{
			byte iType = (byte)stream.ReadByte();
			// A type byte of 2 is mapped to Number; any other byte is cast straight to the enum.
			// Either way the setter's limit reset is overwritten by the limits read next.
			switch( iType )
			{
				case (2):
					this.ValueType = PortConnectorValueTypes.Number;
					this.DeSerialize_IDCommon( serializer, stream );
					break;
				default:
					this.ValueType = (PortConnectorValueTypes)iType;
					this.DeSerialize_IDCommon( serializer, stream );
					break;
			}
		}

		private void DeSerialize_IDCommon( SerializeMfc serializer, Stream stream )
		{
			// The value is read before the limits and flags, matching the order Serialize writes
			// them.
			Value.DeSerialize( serializer, stream );

			Min = serializer.DeSerializeDouble( stream );
			Max = serializer.DeSerializeDouble( stream );

			DecimalPlaces = (byte)stream.ReadByte();
			CanChangeLimits = serializer.DeSerializeBool( stream );
			CanChangeValueType = serializer.DeSerializeBool( stream );
		}

		/// <summary>
		/// True only when the type matches and the new range encloses the current one: current
		/// 0..100 with new -10..200 gives true, while new 10..100 gives false.
		/// </summary>
		public bool ForceDirectMove( PortConnectorValues pcvNew )
		{
			if( pcvNew.ValueType != this.valueType )
				return false;
			if( pcvNew.Min > this.Min )
				return false;
			if( pcvNew.Max < this.Max )
				return false;
			return true;
		}

		/// <summary>
		/// Returns a new object built by the copy constructor.
		/// </summary>
		public object Clone()
		{
			return new PortConnectorValues( this );
		}
	}
}
