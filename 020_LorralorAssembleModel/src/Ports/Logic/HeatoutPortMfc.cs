using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Summer switch-off of a heating: Current (heating released) goes off when the outside
    /// temperature reaches Limit plus Hysteresis and on again at Limit minus Hysteresis; in
    /// between it keeps its state.
    /// </summary>
    public class HeatoutPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public PortConnector Outside;
        public PortConnector Limit;
        public PortConnector Hysteresis;

        public HeatoutPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Heatout)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            Current.Value = Current.Max;
            Outside = new PortConnector(this, 11, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50d, 50d));
            Limit = new PortConnector(this, 12, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50d, 50d));
            Limit.Value = 18d;
            Limit.Send2Flash = true;
            Hysteresis = new PortConnector(this, 13, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0d, 10d));
            Hysteresis.Value = 1d;
            Hysteresis.Send2Flash = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(Outside);
            ConnectorList.Add(Limit);
            ConnectorList.Add(Hysteresis);
        }

        public override void ComputeResult()
        {
            if (!Outside.Value.HasValue || !Limit.Value.HasValue)
                return;
            double hysteresis = Hysteresis.Value.HasValue ? Hysteresis.Value.Value : 0d;
            if (Outside.Value.Value >= Limit.Value.Value + hysteresis)
                Current.Value = Current.Min;
            else if (Outside.Value.Value <= Limit.Value.Value - hysteresis)
                Current.Value = Current.Max;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.IsInput && FreigabeEuI)
                    ComputeResult();
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            DisposeConnectors(new[] { Outside, Limit, Hysteresis });
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("HeatoutPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
