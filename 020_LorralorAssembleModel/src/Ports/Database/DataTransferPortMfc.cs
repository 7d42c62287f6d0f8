using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// Sends Value under DataID of ControlSystemID to the server (DataTransferPortTypes: Read
    /// asks for it, Write and GlobalSetting store it) whenever the value changes or Trigger is set.
    /// </summary>
    public class DataTransferPortMfc : DatabasePortBaseMfc, ISerializeMfc
    {
        public PortConnector Value, ControlSystemID, DataID;

        private const byte SERIALIZE_VERSION = 1;
        private readonly ConnectorValuesData data = new ConnectorValuesData();

        public DataTransferPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.DataTransfer)
        {
            Current = new PortConnector(this, (byte)DataTransferConnectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Value = new PortConnector(this, (byte)DataTransferConnectors.Value, true, true, PortConnectorValueTypes.String);
            ControlSystemID = new PortConnector(this, (byte)DataTransferConnectors.ControlSystemID, false, false, PortConnectorValueTypes.String);
            ControlSystemID.Send2Flash = true;
            DataID = new PortConnector(this, (byte)DataTransferConnectors.DataID, false, false, PortConnectorValueTypes.String);
            DataID.Send2Flash = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(Value);
            ConnectorList.Add(ControlSystemID);
            ConnectorList.Add(DataID);
            SendEveryItem = true;
        }

        protected override ISerializeMfc DataObject
        {
            get
            {
                data.Set(ConfigType, ControlSystemID, DataID, Value);
                return data;
            }
        }

        protected override ConfigProperties ConfigProperty
        {
            get { return ConfigProperties.DataTransfer; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            if (connector == Value || connector == Trigger)
            {
                base.ConnectorValueChanged(connector);
                Current.Value = FreigabeEuI ? Current.Max : Current.Min;
            }
            else
            {
                DoPortBaseConnectorValueChanged(connector);
            }
        }

        public override void Dispose()
        {
            DisposeConnector(ref Value);
            DisposeConnector(ref ControlSystemID);
            DisposeConnector(ref DataID);
            base.Dispose();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("DataTransferPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
