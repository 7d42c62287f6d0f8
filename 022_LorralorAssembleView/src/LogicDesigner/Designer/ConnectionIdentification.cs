/*
 * Holds the data that identifies one connector on a designer item: its value type, a byte id, a
 * 16-bit address, a GUID string, its name and orientation, the designer item itself, and a list of
 * ConnectionMerker entries. Every property stores and returns its value without any checks.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Core.Designer;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public class ConnectionIdentification
    {
        private PortConnectorValueTypes _valueType;
        /// <summary>
        /// A Byte, so the id ranges from 0 to 255.
        /// </summary>
        private Byte _conId;
        /// <summary>
        /// An unsigned 16-bit value, so the address ranges from 0 to 65535.
        /// </summary>
        private UInt16 _fbAddress;
        private string _fbGuid;
        private List<ConnectionMerker> _connections;
        private string _connectorName;
        private ConnectorOrientation _orientation;
        private RssDesignerItem _designerItem;

        public ConnectionIdentification()
        {
            // The list is created here so that a new instance starts with an empty, non-null
            // Connections list. The setter can still replace it, even with null.
            Connections=new List<ConnectionMerker>();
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

        public List<ConnectionMerker> Connections
        {
            get => _connections;
            set => _connections = value;
        }

        public RssDesignerItem DesignerItem
        {
            get => _designerItem;
            set => _designerItem = value;
        }
    }
}
