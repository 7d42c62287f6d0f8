namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using System.IO;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Serializer;

    /// <summary>
    /// Mapping of one connection: the source range (From) onto the sink range (To), the value sent
    /// when the source is empty, and whether the value is moved unchanged. LastValue is the last
    /// value given to the sink and is not saved.
    /// </summary>
    public class PortConnectionValues : ICloneable, ISerializeMfc
    {
        public DoubleN FromMinValue;
        public DoubleN FromMaxValue;
        public DoubleN ToMinValue;
        public DoubleN ToMaxValue;
        public DoubleN EmptyValue;
        public DoubleN LastValue;
        public bool DirectMove = true;
        public bool CbOnSinkChecked;
        public bool CbOffSinkChecked;
        private byte m_iSerVersion = 1;

        public PortConnectionValues()
        {
        }

        public PortConnectionValues(PortConnectionValues old)
        {
            FromMinValue = old.FromMinValue;
            FromMaxValue = old.FromMaxValue;
            ToMinValue = old.ToMinValue;
            ToMaxValue = old.ToMaxValue;
            EmptyValue = old.EmptyValue;
            DirectMove = old.DirectMove;
            CbOnSinkChecked = old.CbOnSinkChecked;
            CbOffSinkChecked = old.CbOffSinkChecked;
        }

        public object Clone()
        {
            return new PortConnectionValues(this);
        }

        /// <summary>
        /// Layout: version, the four range limits, the empty value, then DirectMove and the two
        /// sink flags.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(m_iSerVersion);
            FromMinValue.Serialize(serializer, stream);
            FromMaxValue.Serialize(serializer, stream);
            ToMinValue.Serialize(serializer, stream);
            ToMaxValue.Serialize(serializer, stream);
            EmptyValue.Serialize(serializer, stream);
            stream.WriteByte(serializer.SerializeBoolToByte(DirectMove));
            stream.WriteByte(serializer.SerializeBoolToByte(CbOnSinkChecked));
            stream.WriteByte(serializer.SerializeBoolToByte(CbOffSinkChecked));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte iVersion = (byte)stream.ReadByte();
            if (iVersion != m_iSerVersion)
                throw new NotSupportedException("Unbekannte Version für PortConnectionValues.DeSerialize:" + iVersion.ToString());
            FromMinValue.DeSerialize(serializer, stream);
            FromMaxValue.DeSerialize(serializer, stream);
            ToMinValue.DeSerialize(serializer, stream);
            ToMaxValue.DeSerialize(serializer, stream);
            EmptyValue.DeSerialize(serializer, stream);
            DirectMove = serializer.DeSerializeBool(stream);
            CbOnSinkChecked = serializer.DeSerializeBool(stream);
            CbOffSinkChecked = serializer.DeSerializeBool(stream);
        }
    }
}
