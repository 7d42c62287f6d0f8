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
    /// Scales Input from InMin..InMax onto OutMin..OutMax: LINE follows the line beyond the ends
    /// too, VALUE keeps the result within OutMin..OutMax.
    /// </summary>
    public class ScalePortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Input = 11,
            InMin = 12,
            InMax = 13,
            OutMin = 14,
            OutMax = 15
        }

        public PortConnector Input, InMin, InMax, OutMin, OutMax;

        private const byte SERIALIZE_VERSION = 1;

        public ScalePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Scale)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Number);
            Input.IsImportantForLogic = true;
            InMin = Parameter(Connectors.InMin, 0d);
            InMax = Parameter(Connectors.InMax, 100d);
            OutMin = Parameter(Connectors.OutMin, 0d);
            OutMax = Parameter(Connectors.OutMax, 100d);
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            ConnectorList.Add(InMin);
            ConnectorList.Add(InMax);
            ConnectorList.Add(OutMin);
            ConnectorList.Add(OutMax);
            ConfigChanged += OnConfigChanged;
        }

        private PortConnector Parameter(Connectors id, double value)
        {
            var parameter = new PortConnector(this, (byte)id, false, false, PortConnectorValueTypes.Number);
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
            DisposeConnector(ref InMin);
            DisposeConnector(ref InMax);
            DisposeConnector(ref OutMin);
            DisposeConnector(ref OutMax);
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
                    Current.Value = NullReasons.NullOutInvalid;
                    return;
                }
                double outMin = OutMin.Value.Value, outMax = OutMax.Value.Value;
                double result = MathMfc.ConvertLinear(Input.Value.Value, InMin.Value.Value, InMax.Value.Value, outMin, outMax, Current.DecimalPlaces);
                if (ConfigType == (byte)ScalePortTypes.VALUE)
                    result = Math.Min(Math.Max(result, Math.Min(outMin, outMax)), Math.Max(outMin, outMax));
                Current.Value = result;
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
                throw new NotSupportedException("ScalePortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
