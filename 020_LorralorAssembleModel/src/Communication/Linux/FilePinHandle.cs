/*
 * Describes one hardware pin reached through files: its paths, value ranges, optional scaling and
 * open streams. It also writes and reads that description in a versioned binary layout. Serialize
 * writes a version byte, the name, the direction and config bytes, then a payload chosen by
 * MultiConfig. DeSerialize reads the same sequence back and must stay in step with it field for
 * field. The private pin-file helpers hold the path, range and decimal-places block shared by the
 * PWM, PT1000 and Single layouts. Setting Gpio also resets the raw range and the config, so the
 * order of property assignments matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication.Linux
{
    public class FilePinHandle : ISerializeMfc
    {
        private ushort _gpio;
        private string _name;
        /// <summary>
        /// PinPath1 is the main pin file; PinPath2 is written and read only in the PT1000 layout.
        /// </summary>
        private string _pinPath1;
        private string _pinPath2;
        private PinDirection _direction;
        private MultiPinConfig _multiConfig;
        /// <summary>
        /// Min and Max are the scaled value range, while PinMin and PinMax are the raw range at the
        /// pin file; for a GPIO pin the raw range is 0 to 1.
        /// </summary>
        private double _min;
        private double _max;
        private long _pinMin;
        private long _pinMax;
        private byte _decimalPlaces;
        /// <summary>
        /// Limit is persisted only together with a ScaleList of more than one entry.
        /// </summary>
        private double _limit;
        /// <summary>
        /// Nullable so that having no scale can be told apart from a scale of zero; the Single
        /// layout writes a presence flag ahead of it.
        /// </summary>
        private Nullable<double> _scale;
        private ScaleValueList _scaleList;
        /// <summary>
        /// The streams and the write-only flag are runtime state: neither Serialize nor DeSerialize
        /// touches them.
        /// </summary>
        private FileStream _pinStream1;
        private bool _pinStream1IsWriteOnly;
        private FileStream _pinStream2;
        /// <summary>
        /// Written as the first byte of every record; DeSerialize accepts only the value 1.
        /// </summary>
        private byte _serializerVersion = 1;

        public FilePinHandle()
        {
        }

        public ushort Gpio
        {
            get { return _gpio; }
            set
            {
                // Choosing a GPIO pin forces a raw range of 0..1 and the GPIO config, overwriting
                // any PinMin, PinMax or MultiConfig set earlier; in an object initializer, values
                // meant to survive must come after Gpio.
                _gpio = value;
                PinMin = 0L;
                PinMax = 1L;
                MultiConfig = MultiPinConfig.GPIO;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string PinPath1
        {
            get { return _pinPath1; }
            set { _pinPath1 = value; }
        }

        public string PinPath2
        {
            get { return _pinPath2; }
            set { _pinPath2 = value; }
        }

        public PinDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public MultiPinConfig MultiConfig
        {
            get { return _multiConfig; }
            set { _multiConfig = value; }
        }

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public long PinMin
        {
            get { return _pinMin; }
            set { _pinMin = value; }
        }

        public long PinMax
        {
            get { return _pinMax; }
            set { _pinMax = value; }
        }

        public byte DecimalPlaces
        {
            get { return _decimalPlaces; }
            set { _decimalPlaces = value; }
        }

        public double Limit
        {
            get { return _limit; }
            set { _limit = value; }
        }

        public Nullable<double> Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public ScaleValueList ScaleList
        {
            get { return _scaleList; }
            set { _scaleList = value; }
        }

        public FileStream PinStream1
        {
            get { return _pinStream1; }
            set { _pinStream1 = value; }
        }

        public bool PinStream1IsWriteOnly
        {
            get { return _pinStream1IsWriteOnly; }
            set { _pinStream1IsWriteOnly = value; }
        }

        public FileStream PinStream2
        {
            get { return _pinStream2; }
            set { _pinStream2 = value; }
        }

        /// <summary>
        /// Yields for example "Grove_1 Output GPIO 82" for a handle named Grove_1 with Gpio 82, or
        /// "X Input Single (0/11)" for a Single pin with Min 0 and Max 11.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(Name);
            result.Append(' ');
            result.Append(Direction.ToString());
            result.Append(' ');
            result.Append(MultiConfig.ToString());
            result.Append(' ');
            // Only GPIO, Boolean and Single add detail; any other config leaves the text ending in
            // a space.
            switch (MultiConfig)
            {
                case MultiPinConfig.GPIO:
                    result.Append(Gpio);
                    break;
                case MultiPinConfig.Boolean:
                    result.Append("(0/1)");
                    break;
                case MultiPinConfig.Single:
                    result.Append("(");
                    result.Append(Min);
                    result.Append("/");
                    result.Append(Max);
                    result.Append(')');
                    break;
            }
            return result.ToString();
        }

        /// <summary>
        /// Shared block for the PWM, PT1000 and Single layouts: path, scaled range, raw range, then
        /// decimal places; DeSerializePinFile reads the same six fields in this order.
        /// </summary>
        private void SerializePinFile(SerializeMfc b, Stream c)
        {
            c.Write(b.SerializeString(PinPath1));
            c.Write(b.SerializeDouble(Min));
            c.Write(b.SerializeDouble(Max));
            c.Write(b.SerializeLong(PinMin));
            c.Write(b.SerializeLong(PinMax));
            c.Write(b.SerializeByte(DecimalPlaces));
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version goes first so DeSerialize can reject an unknown layout before reading
            // anything else.
            stream.WriteByte(_serializerVersion);
            stream.Write(serializer.SerializeString(Name));
            // Direction and MultiConfig are stored as single bytes, so their enum values must lie
            // in 0..255 to round-trip.
            stream.Write(serializer.SerializeByte((byte)Direction));
            stream.Write(serializer.SerializeByte((byte)MultiConfig));
            // Any config value not listed here writes nothing after the config byte.
            switch (MultiConfig)
            {
                case MultiPinConfig.GPIO:
                    // Only the number is stored; on reading, the Gpio setter rebuilds the 0..1 raw
                    // range and the GPIO config.
                    stream.Write(serializer.SerializeUshort(_gpio));
                    break;
                case MultiPinConfig.Boolean:
                case MultiPinConfig.String:
                    stream.Write(serializer.SerializeString(PinPath1));
                    break;
                case MultiPinConfig.PWM:
                    SerializePinFile(serializer, stream);
                    break;
                case MultiPinConfig.PT1000:
                    SerializePinFile(serializer, stream);
                    stream.Write(serializer.SerializeString(PinPath2));
                    break;
                case MultiPinConfig.Single:
                    SerializePinFile(serializer, stream);
                    stream.Write(serializer.SerializeBool(Scale.HasValue));
                    if (Scale.HasValue)
                        stream.Write(serializer.SerializeDouble(Scale.Value));
                    // A list is written only when it has at least two entries; a null or one-entry
                    // list, and Limit with it, is dropped.
                    stream.Write(serializer.SerializeBool(ScaleList != null && ScaleList.Count > 1u));
                    if (ScaleList != null && ScaleList.Count > 1u)
                    {
                        stream.Write(serializer.SerializeDouble(Limit));
                        stream.Write(serializer.Serialize(ScaleList));
                    }
                    break;
            }
        }

        private void DeSerializePinFile(SerializeMfc b, Stream c)
        {
            PinPath1 = b.DeSerializeString(c);
            Min = b.DeSerializeDouble(c);
            Max = b.DeSerializeDouble(c);
            PinMin = b.DeSerializeLong(c);
            PinMax = b.DeSerializeLong(c);
            DecimalPlaces = (byte)c.ReadByte();
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, and the byte cast turns that into 255, so an
            // empty stream also ends in the NotSupportedException.
            byte version = (byte)stream.ReadByte();
            if (version == 1)
            {
                Name = serializer.DeSerializeString(stream);
                Direction = (PinDirection)stream.ReadByte();
                // Assigned before the switch; in the GPIO case the Gpio setter sets it again to
                // the same value.
                MultiConfig = (MultiPinConfig)stream.ReadByte();
                switch (MultiConfig)
                {
                    case MultiPinConfig.GPIO:
                        Gpio = serializer.DeSerializeUshort(stream);
                        break;
                    case MultiPinConfig.Boolean:
                    case MultiPinConfig.String:
                        PinPath1 = serializer.DeSerializeString(stream);
                        break;
                    case MultiPinConfig.PWM:
                        DeSerializePinFile(serializer, stream);
                        break;
                    case MultiPinConfig.PT1000:
                        DeSerializePinFile(serializer, stream);
                        PinPath2 = serializer.DeSerializeString(stream);
                        break;
                    case MultiPinConfig.Single:
                        DeSerializePinFile(serializer, stream);
                        // Scale is reassigned on every read, to null when the flag is false.
                        if (serializer.DeSerializeBool(stream))
                            Scale = new Nullable<double>(serializer.DeSerializeDouble(stream));
                        else
                            Scale = new Nullable<double>();
                        // When this flag is false, Limit and ScaleList keep whatever values this
                        // object already held.
                        if (serializer.DeSerializeBool(stream))
                        {
                            Limit = serializer.DeSerializeDouble(stream);
                            // A fresh list is filled, so a list shared with other handles is not
                            // altered.
                            ScaleList = new ScaleValueList();
                            serializer.DeSerialize(stream, ScaleList);
                        }
                        break;
                }
            }
            else
                throw new NotSupportedException("FilePinHandle.DeSerialize true für die Verisonsnummer des Eintrags. Version=" + version.ToString());
        }
    }
}
