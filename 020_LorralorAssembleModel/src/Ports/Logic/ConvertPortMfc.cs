using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Converts Input by ConfigType (ConvertPortTypes): N2N maps Min1..Max1 linearly onto
    /// Min2..Max2 (or passes it on unchanged while Direct is on), B2N gives Max2 for on and Min2
    /// for off, N2B gives on for any number but 0, B2B passes the switch state on. An empty Input
    /// gives the value of Empty.
    /// </summary>
    public class ConvertPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public PortConnector Input, Empty, Direct, Min1, Max1, Min2, Max2;

        private const byte SERIALIZE_VERSION = 1;

        public ConvertPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Convert)
        {
            Current = new PortConnector(this, (byte)ConvertPortConnectors.Current, false, true, PortConnectorValueTypes.Number);
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
            Input = new PortConnector(this, (byte)ConvertPortConnectors.Input, true, false, PortConnectorValueTypes.Number);
            Input.AlternateValueTypes = Current.AlternateValueTypes;
            Input.IsImportantForLogic = true;
            Empty = Parameter(ConvertPortConnectors.Empty, PortConnectorValueTypes.Number, NullReasons.NullOutInvalid);
            Direct = Parameter(ConvertPortConnectors.Direct, PortConnectorValueTypes.Boolean, 0d);
            Min1 = Parameter(ConvertPortConnectors.Min1, PortConnectorValueTypes.Number, 0d);
            Max1 = Parameter(ConvertPortConnectors.Max1, PortConnectorValueTypes.Number, 100d);
            Min2 = Parameter(ConvertPortConnectors.Min2, PortConnectorValueTypes.Number, 0d);
            Max2 = Parameter(ConvertPortConnectors.Max2, PortConnectorValueTypes.Number, 100d);
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            ConnectorList.Add(Empty);
            ConnectorList.Add(Direct);
            ConnectorList.Add(Min1);
            ConnectorList.Add(Max1);
            ConnectorList.Add(Min2);
            ConnectorList.Add(Max2);
            ConfigChanged += OnConfigChanged;
        }

        private PortConnector Parameter(ConvertPortConnectors id, PortConnectorValueTypes type, DoubleN value)
        {
            var parameter = new PortConnector(this, (byte)id, false, false, type);
            parameter.Value = value;
            parameter.Send2Flash = true;
            return parameter;
        }

        private void OnConfigChanged(object sender)
        {
            ComputeResult();
        }

        public override void Dispose()
        {
            ConfigChanged -= OnConfigChanged;
            DisposeConnector(ref Input);
            DisposeConnector(ref Empty);
            DisposeConnector(ref Direct);
            DisposeConnector(ref Min1);
            DisposeConnector(ref Max1);
            DisposeConnector(ref Min2);
            DisposeConnector(ref Max2);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector != Current)
                    ComputeResult();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                if (!Input.Value.HasValue || Input.Value.IsString)
                {
                    Current.Value = Empty.Value;
                    return;
                }
                double input = Input.Value.Value;
                switch ((ConvertPortTypes)ConfigType)
                {
                    case ConvertPortTypes.N2N:
                        Current.Value = Direct.Value.HasValueGT0 ? input
                            : MathMfc.ConvertLinear(input, Min1.Value.Value, Max1.Value.Value, Min2.Value.Value, Max2.Value.Value, Current.DecimalPlaces);
                        break;
                    case ConvertPortTypes.B2N:
                        Current.Value = input > Input.Min ? Max2.Value : Min2.Value;
                        break;
                    case ConvertPortTypes.N2B:
                        Current.Value = input != 0 ? Current.Max : Current.Min;
                        break;
                    default:
                        Current.Value = input > Input.Min ? Current.Max : Current.Min;
                        break;
                }
            }
            catch (Exception exc)
            {
                MsgMfc.SendCRException(this, exc);
            }
            finally
            {
                PortMonitorExit();
            }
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
                throw new NotSupportedException("ConvertPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
