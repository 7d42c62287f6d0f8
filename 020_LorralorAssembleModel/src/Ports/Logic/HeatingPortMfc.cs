using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Heating curve: Current is the flow temperature for the outside temperature,
    /// room + shift + slope * (room - outside), kept between FlowMin and FlowMax. At or above Eco
    /// outside the heating is off (Current at its minimum) unless the outside temperature is below
    /// Frost. Status tells which case holds (HeatingPortStatus).
    /// </summary>
    public class HeatingPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public PortConnector Status;
        public PortConnector Outside;
        public PortConnector Room;
        public PortConnector Slope;
        public PortConnector Shift;
        public PortConnector FlowMin;
        public PortConnector FlowMax;
        public PortConnector Frost;
        public PortConnector Eco;

        public HeatingPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Heating)
        {
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0d, 120d));
            Status = new PortConnector(this, 10, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 5d));
            Outside = new PortConnector(this, 11, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50d, 50d));
            Room = Parameter(12, 20d, 1, 5d, 35d);
            Slope = Parameter(13, 1.2d, 2, 0d, 5d);
            Shift = Parameter(14, 0d, 1, -20d, 20d);
            FlowMin = Parameter(15, 20d, 1, 0d, 120d);
            FlowMax = Parameter(16, 75d, 1, 0d, 120d);
            Frost = Parameter(17, 3d, 1, -50d, 50d);
            Eco = Parameter(18, 18d, 1, -50d, 50d);
            ConnectorList.Add(Current);
            ConnectorList.Add(Status);
            ConnectorList.Add(Outside);
        }

        private PortConnector Parameter(byte conId, double value, byte decimalPlaces, double min, double max)
        {
            PortConnector connector = new PortConnector(this, conId, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, decimalPlaces, min, max));
            connector.Value = value;
            connector.Send2Flash = true;
            ConnectorList.Add(connector);
            return connector;
        }

        private static double Get(PortConnector connector)
        {
            return connector.Value.HasValue ? connector.Value.Value : 0d;
        }

        public override void ComputeResult()
        {
            HeatingPortStatus status;
            double flow;
            if (!FreigabeEuI)
            {
                status = HeatingPortStatus.Inaktiv;
                flow = Current.Min;
            }
            else if (!Outside.Value.HasValue)
            {
                status = HeatingPortStatus.Direkt;
                flow = Get(Room) + Get(Shift);
            }
            else if (Outside.Value.Value < Get(Frost))
            {
                status = HeatingPortStatus.Frostschutz;
                flow = Math.Max(Get(FlowMin), Curve());
            }
            else if (Outside.Value.Value >= Get(Eco))
            {
                status = HeatingPortStatus.EcoSchwelle;
                flow = Current.Min;
            }
            else
            {
                status = HeatingPortStatus.Normalbetrieb;
                flow = Curve();
            }
            Status.Value = (double)status;
            Current.Value = Math.Round(flow, 1);
        }

        private double Curve()
        {
            double flow = Get(Room) + Get(Shift) + Get(Slope) * (Get(Room) - Outside.Value.Value);
            return Math.Max(Get(FlowMin), Math.Min(Get(FlowMax), flow));
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.IsInput)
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

        public override void OnFreigabeChanged()
        {
            base.OnFreigabeChanged();
            ComputeResult();
        }

        public override void Dispose()
        {
            DisposeConnectors(new[] { Status, Outside, Room, Slope, Shift, FlowMin, FlowMax, Frost, Eco });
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
                throw new NotSupportedException("HeatingPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
