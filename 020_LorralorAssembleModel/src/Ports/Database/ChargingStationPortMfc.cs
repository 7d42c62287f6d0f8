using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// A charging station's connector: its name, connector ID and meter, with the OCPP status and
    /// the power it charges with. Its values go to the server when the status changes or Trigger
    /// is set; Current shows whether it is charging (power above 0).
    /// </summary>
    public class ChargingStationPortMfc : DatabasePortBaseMfc, ISerializeMfc
    {
        public PortConnector StationName, ConnectorId, Meter, OcppStatus, OcppRemoteStartStop, CurrentPower;

        private const byte SERIALIZE_VERSION = 1;
        private readonly ConnectorValuesData data = new ConnectorValuesData();

        public ChargingStationPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.ChargingStation)
        {
            Current = new PortConnector(this, (byte)ChargingStationConnectors.Current, false, true, PortConnectorValueTypes.Boolean);
            StationName = Text(ChargingStationConnectors.Name);
            ConnectorId = Text(ChargingStationConnectors.ConnectorId);
            Meter = Text(ChargingStationConnectors.Meter);
            OcppStatus = new PortConnector(this, (byte)ChargingStationConnectors.OcppStatus, true, false, PortConnectorValueTypes.String);
            OcppRemoteStartStop = new PortConnector(this, (byte)ChargingStationConnectors.OcppRemoteStartStop, true, true, PortConnectorValueTypes.Boolean);
            CurrentPower = new PortConnector(this, (byte)ChargingStationConnectors.CurrentPower, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, -1000, 1000));
            foreach (PortConnector connector in new[] { Current, StationName, ConnectorId, Meter, OcppStatus, OcppRemoteStartStop, CurrentPower })
                ConnectorList.Add(connector);
        }

        private PortConnector Text(ChargingStationConnectors id)
        {
            var text = new PortConnector(this, (byte)id, false, false, PortConnectorValueTypes.String);
            text.Send2Flash = true;
            return text;
        }

        protected override ISerializeMfc DataObject
        {
            get
            {
                data.Set(ConfigType, StationName, ConnectorId, Meter, OcppStatus, OcppRemoteStartStop, CurrentPower);
                return data;
            }
        }

        protected override ConfigProperties ConfigProperty
        {
            get { return ConfigProperties.ChargingStation; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            if (connector == CurrentPower && FreigabeEuI)
                Current.Value = CurrentPower.Value.HasValueGT0 ? Current.Max : Current.Min;
            if (connector == Trigger || connector == OcppStatus || connector == OcppRemoteStartStop)
                base.ConnectorValueChanged(connector);
            else
                DoPortBaseConnectorValueChanged(connector);
        }

        public override void Dispose()
        {
            DisposeConnector(ref StationName);
            DisposeConnector(ref ConnectorId);
            DisposeConnector(ref Meter);
            DisposeConnector(ref OcppStatus);
            DisposeConnector(ref OcppRemoteStartStop);
            DisposeConnector(ref CurrentPower);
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
                throw new NotSupportedException("ChargingStationPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
