using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Two-point switch: Current switches on when Input rises above OnValue and off when it falls
    /// below OffValue, and keeps its state in between. With OnValue below OffValue it works the
    /// other way round (on below OnValue, off above OffValue).
    /// </summary>
    public class HysteresePortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Input = 11,
            OnValue = 12,
            OffValue = 13
        }

        public PortConnector Input, OnValue, OffValue;

        private const byte SERIALIZE_VERSION = 1;

        public HysteresePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Hysterese)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Number);
            Input.IsImportantForLogic = true;
            OnValue = new PortConnector(this, (byte)Connectors.OnValue, false, false, PortConnectorValueTypes.Number);
            OnValue.Value = 0d;
            OnValue.Send2Flash = true;
            OffValue = new PortConnector(this, (byte)Connectors.OffValue, false, false, PortConnectorValueTypes.Number);
            OffValue.Value = 0d;
            OffValue.Send2Flash = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            ConnectorList.Add(OnValue);
            ConnectorList.Add(OffValue);
        }

        public override void Dispose()
        {
            DisposeConnector(ref Input);
            DisposeConnector(ref OnValue);
            DisposeConnector(ref OffValue);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Input || connector == OnValue || connector == OffValue)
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
                if (!Input.Value.HasValue || !OnValue.Value.HasValue || !OffValue.Value.HasValue)
                {
                    Current.Value = NullReasons.NullOutInvalid;
                    return;
                }
                double input = Input.Value.Value, on = OnValue.Value.Value, off = OffValue.Value.Value;
                bool rising = on >= off;
                if (rising ? input > on : input < on)
                    Current.Value = Current.Max;
                else if (rising ? input < off : input > off)
                    Current.Value = Current.Min;
                else if (!Current.Value.HasValue)
                    Current.Value = Current.Min;
                if (Trace)
                    MsgMfc.SendTraceMessage(this, "Hysterese " + Input.Value.ToString() + " -> " + Current.Value.ToString());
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
                throw new NotSupportedException("HysteresePortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
