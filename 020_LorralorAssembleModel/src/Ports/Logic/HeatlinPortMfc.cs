using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Linear heating curve through two points: the outside temperature X1 gives the flow
    /// temperature Y1, X2 gives Y2; Current follows the line between them and stays within Y1 and
    /// Y2 beyond the points.
    /// </summary>
    public class HeatlinPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public PortConnector Input;
        public PortConnector X1;
        public PortConnector Y1;
        public PortConnector X2;
        public PortConnector Y2;

        public HeatlinPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Heatlin)
        {
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0d, 120d));
            Input = new PortConnector(this, 11, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50d, 50d));
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            X1 = Parameter(12, -15d);
            Y1 = Parameter(13, 70d);
            X2 = Parameter(14, 20d);
            Y2 = Parameter(15, 25d);
        }

        private PortConnector Parameter(byte conId, double value)
        {
            PortConnector connector = new PortConnector(this, conId, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50d, 120d));
            connector.Value = value;
            connector.Send2Flash = true;
            ConnectorList.Add(connector);
            return connector;
        }

        public override void ComputeResult()
        {
            if (!Input.Value.HasValue || !X1.Value.HasValue || !Y1.Value.HasValue || !X2.Value.HasValue || !Y2.Value.HasValue
                || X1.Value.Value == X2.Value.Value)
            {
                Current.Value = NullReasons.MissingArguments;
                return;
            }
            double x1 = X1.Value.Value, y1 = Y1.Value.Value, x2 = X2.Value.Value, y2 = Y2.Value.Value;
            double y = y1 + (Input.Value.Value - x1) * (y2 - y1) / (x2 - x1);
            Current.Value = Math.Round(Math.Max(Math.Min(y1, y2), Math.Min(Math.Max(y1, y2), y)), 1);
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
            DisposeConnectors(new[] { Input, X1, Y1, X2, Y2 });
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
                throw new NotSupportedException("HeatlinPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
