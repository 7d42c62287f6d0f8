/*
 * Holds one connector's identity, address, naming and ordering data, and round-trips it through a
 * binary stream using an MFC-style serializer. Serialize writes a leading version byte and then
 * the fields in a fixed order, and DeSerialize must read them back in exactly that order.
 * SetSerializeCompatiblity is called before Serialize to pick the version byte from the target
 * format version. Both byte values currently share one field layout. The Boolean flag is kept only
 * in memory and never travels through the stream.
 */
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using System;
using System.ComponentModel;
using System.IO;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /* <summary>Property Name is:- Addrtess 
   "Display Name"
   "Axis/ID"
   "Export Name"</summary> */
    public class ConnectorInfo : ISerializeMfc
    {

        #region [ Feilds ]

        private ulong _id;
        private Guid _fbGuid;
        private UInt16 _fbAddress;
        private byte _conId;
        private string _displayName;
        private string _axisId;
        private string _exportName;
        private string _color;
        private int _orderNumber;
        private bool _boolean;

        /// <summary>
        /// Defaults to 1, so Serialize writes the current marker unless SetSerializeCompatiblity
        /// lowers it to 0.
        /// </summary>
        private byte _serializeVersion = 1;
        #endregion[ Feilds ]

        #region [ Constructor ]

        public ConnectorInfo()
        {
        }

        #endregion[ Constructor ]

        #region [ Properties ]

        public ulong Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public Guid FbGuid
        {
            get { return _fbGuid; }
            set { _fbGuid = value; }
        }

        public UInt16 FBAddress
        {
            get { return _fbAddress; }
            set { _fbAddress = value; }
        }

        public byte ConId
        {
            get { return _conId; }
            set { _conId = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string AxisId
        {
            get { return _axisId; }
            set { _axisId = value; }
        }

        public string ExportName
        {
            get { return _exportName; }
            set { _exportName = value; }
        }

        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public int OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }


        public bool Boolean
        {
            get { return _boolean; }
            set { _boolean = value; }
        }


        /// <summary>
        /// Returns ExportName when it has text and otherwise falls back to DisplayName. For
        /// example, ExportName "" with DisplayName "Axis 1" yields "Axis 1". The result is null
        /// when both are null.
        /// </summary>
        public string ColumnName
        {
            get
            {
                if (!string.IsNullOrEmpty(ExportName))
                    return ExportName;
                else
                    return DisplayName;
            }
        }

        #endregion[ Properties ]





        #region [ Function ]

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            // The range is half-open: a target of VersionPreBig51 gets 0, while VersionBig51 and
            // anything at or above it, or below PreBig51, gets 1.
            if (version >= SerializeVersion.VersionPreBig51 && version < SerializeVersion.VersionBig51)
            {
                _serializeVersion = 0;
                return;
            }
            _serializeVersion = 1;
        }

        
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte must come first, because DeSerialize switches on it before reading
            // any field.
            stream.WriteByte(_serializeVersion);
            stream.Write(serializer.SerializeUlong(this.Id));
            // The Guid is stored in its string form and parsed back with the Guid string
            // constructor, which throws on malformed text.
            stream.Write(serializer.SerializeString(this.FbGuid.ToString()));
            stream.Write(serializer.SerializeUshort(this.FBAddress));
            // ConId is written as a single raw byte rather than through the serializer, which
            // matches the plain ReadByte on the read side.
            stream.WriteByte(this.ConId);
            stream.Write(serializer.SerializeString(this.DisplayName));
            stream.Write(serializer.SerializeString(this.AxisId));
            stream.Write(serializer.SerializeString(this.ExportName));
            stream.Write(serializer.SerializeString(this.Color));
            // Boolean is not written, and DeSerialize leaves it untouched, so after loading it
            // keeps whatever value the object already had.
            stream.Write(serializer.SerializeInt(this.OrderNumber));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Stream.ReadByte returns -1 at the end of the stream. Cast to byte, that becomes 255,
            // which falls to the default branch.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                // 0 marks the same layout written for the PreBig51..Big51 versions.
                case 0:
                case 1:
                    this.Id = serializer.DeSerializeULong(stream);
                    this.FbGuid = new Guid(serializer.DeSerializeString(stream));
                    this.FBAddress = serializer.DeSerializeUshort(stream);
                    this.ConId = (byte)stream.ReadByte();
                    this.DisplayName = serializer.DeSerializeString(stream);
                    this.AxisId = serializer.DeSerializeString(stream);
                    this.ExportName = serializer.DeSerializeString(stream);
                    this.Color = serializer.DeSerializeString(stream);
                    this.OrderNumber = serializer.DeSerializeInt(stream);
                    break;
                default:
                    // An unknown marker stops the read before any field is consumed, so the
                    // object's current values stay unchanged.
                    throw new NotSupportedException("Not Support Version :" + version.ToString());
            }
        }


        #endregion[ Function ]
    }
}
