using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Current is the maximum, minimum, average or sum (ConfigType, MinMaxPortTypes) of the inputs
    /// 32 and up that hold a number; ConnectorCount sets how many there are (2 at first).
    /// </summary>
    public class MinMaxPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public const byte FirstInput = 32;

        public PortConnector[] Inputs = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;

        public MinMaxPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.MinMax)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Number);
            ConnectorList.Add(Current);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConfigChanged += OnConfigChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateInput(int index)
        {
            var input = new PortConnector(this, (byte)(FirstInput + index), true, false, PortConnectorValueTypes.Number);
            input.IsImportantForLogic = true;
            return input;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Inputs, CreateInput);
        }

        private void OnConfigChanged(object sender)
        {
            ComputeResult();
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            ConfigChanged -= OnConfigChanged;
            DisposeConnectors(Inputs);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (Array.IndexOf(Inputs, connector) >= 0)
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
                int count = 0;
                double result = 0;
                foreach (PortConnector input in Inputs)
                {
                    if (!input.Value.HasValue || input.Value.IsString)
                        continue;
                    double value = input.Value.Value;
                    switch ((MinMaxPortTypes)ConfigType)
                    {
                        case MinMaxPortTypes.MAX:
                            result = count == 0 ? value : Math.Max(result, value);
                            break;
                        case MinMaxPortTypes.MIN:
                            result = count == 0 ? value : Math.Min(result, value);
                            break;
                        default:
                            result += value;
                            break;
                    }
                    count++;
                }
                if (count == 0)
                    Current.Value = NullReasons.NullOutInvalid;
                else if (ConfigType == (byte)MinMaxPortTypes.AVG)
                    Current.Value = MathMfc.Round(result / count, Current.DecimalPlaces);
                else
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
                throw new NotSupportedException("MinMaxPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
