/*
 * Records one RssConnection together with the identifiers of a connector (value type, byte id,
 * 16-bit address, GUID string, name and orientation) and a PortConnectionValues object exposed as
 * ConvertValues. It has the same identifier fields as ConnectionIdentification, without the list
 * or the designer item. Its properties store values without any checks.
 */
using System;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Core.Designer;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public class ConnectionMerker
    {
        private RssConnection _connection;
        /// <summary>
        /// Backs the ConvertValues property; the field name and the property name differ.
        /// </summary>
        private PortConnectionValues _convertedValues;
        private PortConnectorValueTypes _valueType;
        private Byte _conId;
        private UInt16 _fbAddress;
        private string _fbGuid;
        private string _connectorName;
        private ConnectorOrientation _orientation;

        public ConnectionMerker()
        {
            // Created up front so that ConvertValues is non-null on a new instance, while
            // Connection and the string fields stay null until they are set.
            ConvertValues=new PortConnectionValues();
        }

        public RssConnection Connection
        {
            get => _connection;
            set => _connection = value;
        }

        public PortConnectionValues ConvertValues
        {
            get => _convertedValues;
            set => _convertedValues = value;
        }

        public PortConnectorValueTypes ValueType
        {
            get => _valueType;
            set => _valueType = value;
        }

        public Byte ConId
        {
            get => _conId;
            set => _conId = value;
        }

        public UInt16 FBAddress
        {
            get => _fbAddress;
            set => _fbAddress = value;
        }

        public string FBGuid
        {
            get => _fbGuid;
            set => _fbGuid = value;
        }

        public string ConnectorName
        {
            get => _connectorName;
            set => _connectorName = value;
        }

        public ConnectorOrientation Orientation
        {
            get => _orientation;
            set => _orientation = value;
        }
    }
}
